/*
 * Payload of BuildCompletedEvent: the mail compiled from a template.
 */
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    public class BuildCompletedEventArgs
    {
        public MailItemWizardInfo MailItemInfo { get; set; }
    }
}

/*
 * Payload of SeeTutorialEvent, a single flag for the subscribers to read.
 */
namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    public class SeeTutorialEventArgs
    {
        public bool Enabled { get; set; }
    }
}

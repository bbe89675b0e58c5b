using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the questions of a mail template.
    /// </summary>
    public interface IWizardCreateMailViewModel : IViewModel
    {
    }
}

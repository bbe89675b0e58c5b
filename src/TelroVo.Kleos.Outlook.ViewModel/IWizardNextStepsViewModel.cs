using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the further steps after filing.
    /// </summary>
    public interface IWizardNextStepsViewModel : IViewModel
    {
    }
}

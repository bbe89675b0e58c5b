using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the start page, which chooses the page a mail begins on.
    /// </summary>
    public interface IChoiceScenarioViewModel : IViewModel
    {
    }
}

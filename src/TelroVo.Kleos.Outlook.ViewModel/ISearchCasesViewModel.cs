using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the search of a case.
    /// </summary>
    public interface ISearchCasesViewModel : IViewModel
    {
    }
}

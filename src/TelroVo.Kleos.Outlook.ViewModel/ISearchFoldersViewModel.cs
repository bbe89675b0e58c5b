using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the search and creation of a case folder.
    /// </summary>
    public interface ISearchFoldersViewModel : IViewModel
    {
    }
}

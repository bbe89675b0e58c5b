namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: the folder chosen on the folder search (payload FolderViewModel).
    /// </summary>
    public class SelectedFolderEvent
    {
    }
}

namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: the folder chosen on the folder search in filter mode (payload SelectedFilterFolderEventArgs).
    /// </summary>
    public class SelectedFilterFolderEvent
    {
    }
}

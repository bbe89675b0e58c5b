/*
 * Payload of SelectedFilterFolderEvent, which wraps the folder chosen as the filter.
 */
namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    public class SelectedFilterFolderEventArgs
    {
        public FolderViewModel FolderFilter { get; set; }
    }
}

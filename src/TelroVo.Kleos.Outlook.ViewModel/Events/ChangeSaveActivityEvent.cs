namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: whether an activity may be saved (payload ChangeCanSaveActivityEventArgs).
    /// </summary>
    public class ChangeSaveActivityEvent
    {
    }
}

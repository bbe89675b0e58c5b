namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: a follow-up was created (payload FollowUpCreatedEventArgs).
    /// </summary>
    public class FollowUpCreatedEvent
    {
    }
}

namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: a task was created (payload TaskCreatedEventArgs).
    /// </summary>
    public class TaskCreatedEvent
    {
    }
}

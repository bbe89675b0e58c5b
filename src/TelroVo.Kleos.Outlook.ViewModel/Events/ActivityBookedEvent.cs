namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: a timesheet activity was booked (payload ActivityBookedEventArgs).
    /// </summary>
    public class ActivityBookedEvent
    {
    }
}

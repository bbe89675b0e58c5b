namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: an appointment was created (payload AppointmentCreatedEventArgs).
    /// </summary>
    public class AppointmentCreatedEvent
    {
    }
}

namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: whether a long operation is running (payload bool).
    /// </summary>
    public class BusyEvent
    {
    }
}

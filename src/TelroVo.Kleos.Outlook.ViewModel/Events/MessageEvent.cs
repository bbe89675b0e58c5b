namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: a message (an error) to show in the shell (payload MessageEVentPayload).
    /// </summary>
    public class MessageEvent
    {
    }
}

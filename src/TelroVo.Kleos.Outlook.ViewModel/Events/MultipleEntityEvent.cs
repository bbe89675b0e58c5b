namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: several entities were saved from the next-steps wizard (payload MultipleEntityEventArgs).
    /// </summary>
    public class MultipleEntityEvent
    {
    }
}

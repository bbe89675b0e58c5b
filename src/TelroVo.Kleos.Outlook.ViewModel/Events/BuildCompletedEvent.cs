namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: a mail was compiled from a template (payload BuildCompletedEventArgs).
    /// </summary>
    public class BuildCompletedEvent
    {
    }
}

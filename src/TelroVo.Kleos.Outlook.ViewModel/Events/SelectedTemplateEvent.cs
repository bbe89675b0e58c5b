namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: the mail template chosen (payload TemplateInfo).
    /// </summary>
    public class SelectedTemplateEvent
    {
    }
}

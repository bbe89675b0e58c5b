namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: the mail selected in Outlook (payload MailItemInfo).
    /// </summary>
    public class MailItemChangedEvent
    {
    }
}

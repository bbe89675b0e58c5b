namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: the mails selected together in Outlook (payload MailItemInfo[]).
    /// </summary>
    public class MultipleMailItemSelectedEvent
    {
    }
}

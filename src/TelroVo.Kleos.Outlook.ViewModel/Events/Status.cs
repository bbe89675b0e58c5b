/*
 * Severity of a MessageEVentPayload, listed from None up to Faulted.
 */
namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    public enum Status
    {
        None,
        Information,
        Warning,
        Error,
        Faulted
    }
}

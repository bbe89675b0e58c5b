namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: the case chosen on the case search (payload CaseInfo).
    /// </summary>
    public class SelectedCaseEvent
    {
    }
}

namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: whether the tutorial may be opened (payload SeeTutorialEventArgs).
    /// </summary>
    public class SeeTutorialEvent
    {
    }
}

namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Broker key: the country chosen, or the country choice shown (payload ChoiceCountryEventArgs).
    /// </summary>
    public class ChoiceCountryEvent
    {
    }
}

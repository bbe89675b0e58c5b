/*
 * Payload of ChoiceCountryEvent: the chosen country code and the choice's visibility.
 */
namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    public class ChoiceCountryEventArgs
    {
        public string CountryCode { get; set; }

        public bool Visibility { get; set; }
    }
}

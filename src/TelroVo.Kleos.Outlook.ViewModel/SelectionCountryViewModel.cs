/*
 * Offers a fixed list of countries with localized names and stores the one the user picks.
 * OnDataLoaded builds the list and restores the saved code into the field without going through
 * the setter, so reopening the page does not choose again. It also tells the shells, through a
 * ChoiceCountryEvent, whether a country is already saved. Assigning a non-empty SelectedCountry
 * runs Choose, which saves the code under "CountryCode", passes it to the environment, sets up
 * localization again, announces the choice and moves to the sign-in page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The choice of the country whose firms the user signs in to; the choice is kept, the
    /// program's texts follow it and the sign-in comes next.
    /// </summary>
    public class SelectionCountryViewModel : PageViewModelBase, ISelectionCountryViewModel
    {
        /// <summary>
        /// Each entry pairs a code, used as the stored setting and in the localization key, with
        /// the English name used as fallback text.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] Countries =
        {
            new KeyValuePair<string, string>("be", "Belgium"),
            new KeyValuePair<string, string>("cz", "Czech Republic"),
            new KeyValuePair<string, string>("de", "Germany"),
            new KeyValuePair<string, string>("es", "Spain"),
            new KeyValuePair<string, string>("fr", "France"),
            new KeyValuePair<string, string>("it", "Italy"),
            new KeyValuePair<string, string>("nl", "Netherlands"),
            new KeyValuePair<string, string>("pl", "Poland"),
            new KeyValuePair<string, string>("se", "Sweden"),
            new KeyValuePair<string, string>("ww", "International")
        };

        private readonly ISettingsService _settingsService;
        private readonly IAddinApplication _addinApplication;
        private IDictionary<string, string> _dictionaryCountry = new Dictionary<string, string>();
        private string _selectedCountry;

        public SelectionCountryViewModel(IMessageBroker messageBroker, ILocalizationService localizationService, ISettingsService settingsService, INavigationService navigationService, IEnviromentViewModel environment, IAddinApplication addinApplication)
            : base(messageBroker, navigationService, localizationService, environment)
        {
            _settingsService = settingsService;
            _addinApplication = addinApplication;
        }

        /// <summary>
        /// The countries offered, by code, with their names.
        /// </summary>
        public IDictionary<string, string> DictionaryCountry
        {
            get { return _dictionaryCountry; }
            set { SetProperty(ref _dictionaryCountry, value); }
        }

        /// <summary>
        /// The code of the country chosen; choosing one keeps it and goes on to the sign-in.
        /// </summary>
        public string SelectedCountry
        {
            get { return _selectedCountry; }
            set
            {
                // Choose runs on every non-empty assignment, even when the value equals the
                // current one; null or empty only clears the selection, with no save and no
                // navigation.
                _selectedCountry = value;
                OnPropertyChanged();
                if (!string.IsNullOrEmpty(value))
                {
                    Choose(value);
                }
            }
        }

        public override Task OnDataLoaded()
        {
            var countries = new Dictionary<string, string>();
            foreach (var country in Countries)
            {
                // The key is "Country_" plus the code, e.g. "Country_be" with "Belgium" as the
                // fallback; the indexer makes a repeated code overwrite the earlier entry.
                countries[country.Key] = Localize("Country_" + country.Key, country.Value);
            }
            DictionaryCountry = countries;

            // Written to the field, not the property, so the saved code is shown without running
            // Choose and its navigation; the notification on the next line updates the binding.
            _selectedCountry = _settingsService?.GetSettings("CountryCode") as string;
            OnPropertyChanged(nameof(SelectedCountry));
            // Visibility is false when no country was saved, so the shells hide the flag; the
            // empty code leaves ShellViewModel's CountryCode as it was.
            MessageBroker?.Publish<ChoiceCountryEvent, ChoiceCountryEventArgs>(new ChoiceCountryEventArgs { Visibility = !string.IsNullOrEmpty(_selectedCountry), CountryCode = _selectedCountry });
            return base.OnDataLoaded();
        }

        private void Choose(string countryCode)
        {
            _settingsService?.SaveSettings(countryCode, "CountryCode");
            EnvironmentVM?.SetCountryCode(countryCode);
            // Localization is set up again only after the code is saved and given to the
            // environment; it uses the add-in application's culture, or the service's current one
            // when there is no application.
            LocalizationService?.Initialize(_addinApplication?.CultureInfo ?? LocalizationService.CultureInfo);
            MessageBroker?.Publish<ChoiceCountryEvent, ChoiceCountryEventArgs>(new ChoiceCountryEventArgs { Visibility = true, CountryCode = countryCode });
            NavigateTo<ILoginViewModel>();
        }
    }
}

/*
 * Picks the page on each data load: the checks in Route run in a fixed order and the first that
 * fails chooses the page, so the mail pages are reached only with a known, authorized user whose
 * country is settled and whose languages have been read. While the page is loaded it listens to
 * the injected notifier and routes again when UserOpStatus changes; OnUnloaded removes that
 * handler. EnsureCountry may store a derived country code in the settings and push it into the
 * environment. Cancellation ends routing silently and other exceptions go to ReportError.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The start page: it chooses the page a mail begins on (the tutorial on the first run, the
    /// choice of the country before the first sign-in, the sign-in, the check of the permission,
    /// the new mail or the filing) and shows it.
    /// </summary>
    public class ChoiceScenarioViewModel : PageViewModelBase, IChoiceScenarioViewModel
    {
        private readonly ISettingsService _settingsService;
        private readonly ILoginService _loginService;
        private readonly INotifyPropertyChanged _userNotifier;

        /// <param name="userNotifier">tells when the user signs in or out, so that the page, while
        /// shown, chooses again</param>
        public ChoiceScenarioViewModel(IMessageBroker messageBroker, IEnviromentViewModel environment, ISettingsService settingsService, INavigationService navigationService, IStatePersister statePersister, ILoginService loginService, ILocalizationService localizationService, INotifyPropertyChanged userNotifier)
            : base(messageBroker, navigationService, localizationService, environment)
        {
            _settingsService = settingsService;
            _loginService = loginService;
            _userNotifier = userNotifier;
        }

        public override Task OnLoaded()
        {
            if (_userNotifier != null)
            {
                // Removing the handler before adding it keeps a repeated OnLoaded from subscribing
                // twice.
                _userNotifier.PropertyChanged -= OnUserChanged;
                _userNotifier.PropertyChanged += OnUserChanged;
            }
            return base.OnLoaded();
        }

        public override Task OnUnloaded()
        {
            if (_userNotifier != null)
            {
                // Without this removal the notifier would keep routing from a page that is no
                // longer shown.
                _userNotifier.PropertyChanged -= OnUserChanged;
            }
            return base.OnUnloaded();
        }

        public override async Task OnDataLoaded()
        {
            try
            {
                await Route();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                ReportError(exception);
            }
        }

        private async Task Route()
        {
            // A missing setting, one that is not a DateTime, or the default DateTime counts as a
            // first run and sends the user to the tutorial.
            if (!(_settingsService?.GetSettings("InstallationDate") is DateTime installationDate) || installationDate == default(DateTime))
            {
                NavigateTo<ITutorialViewModel>();
                return;
            }

            var userInfo = EnvironmentVM?.GetUserInfo();
            // With no user and no stored country, the country must be chosen before signing in.
            if (userInfo == null && string.IsNullOrEmpty(_settingsService?.GetSettings("CountryCode") as string))
            {
                NavigateTo<ISelectionCountryViewModel>();
                return;
            }

            if (userInfo == null)
            {
                NavigateTo<ILoginViewModel>();
                return;
            }

            // AuthorizationViewModel writes its answer back into the user info, so this step is
            // passed once the permission is granted.
            if (!userInfo.HasAuthorizionForDocuments)
            {
                NavigateTo<IAuthorizationViewModel>();
                return;
            }

            // A signed-in user whose country cannot be determined is sent to choose one.
            if (!EnsureCountry(userInfo.SiteCode))
            {
                NavigateTo<ISelectionCountryViewModel>();
                return;
            }

            await EnsureLanguages();

            // No mail gives the courtesy page; a new mail is split by IsFilled, and any other mail
            // goes to the filing page.
            var mail = MailItem;
            if (mail == null)
            {
                NavigateTo<ICourtesyViewModel>();
            }
            else if (mail.IsNewMail && mail.IsFilled)
            {
                NavigateTo<INewMailFiledViewModel>();
            }
            else if (mail.IsNewMail)
            {
                NavigateTo<INewMailViewModel>();
            }
            else
            {
                NavigateTo<IFiledViewModel>();
            }
        }

        /// <summary>
        /// Makes sure a country is set, taking the one of the environment or of the user's site
        /// code ("wk.it"); false when none is known.
        /// </summary>
        private bool EnsureCountry(string siteCode)
        {
            // Priority: the stored setting, then the environment's code, then the suffix of the
            // site code.
            var countryCode = _settingsService?.GetSettings("CountryCode") as string;
            if (string.IsNullOrEmpty(countryCode))
            {
                countryCode = EnvironmentVM?.CountryCode;
                if (string.IsNullOrEmpty(countryCode) && !string.IsNullOrEmpty(siteCode))
                {
                    // Takes the text after the last dot, so "wk.it" gives "it"; with no dot
                    // LastIndexOf is -1 and the whole code is used, and a trailing dot gives an
                    // empty code, which fails below.
                    countryCode = siteCode.Substring(siteCode.LastIndexOf('.') + 1);
                }

                if (string.IsNullOrEmpty(countryCode))
                {
                    return false;
                }
                // A derived code is stored so later routing finds it in the settings.
                _settingsService?.SaveSettings(countryCode, "CountryCode");
            }

            // The environment is brought in line with the chosen code whenever they differ,
            // including when the code came from the settings.
            if (EnvironmentVM != null && EnvironmentVM.CountryCode != countryCode)
            {
                EnvironmentVM.SetCountryCode(countryCode);
            }
            return true;
        }

        /// <summary>
        /// Reads the languages of the firm's values once per sign-in.
        /// </summary>
        private async Task EnsureLanguages()
        {
            // Languages already present skip the call; an empty list counts as absent, so they are
            // asked for again on the next routing.
            if (_loginService == null || EnvironmentVM == null || (EnvironmentVM.Languages != null && EnvironmentVM.Languages.Any()))
            {
                return;
            }

            // A null answer leaves Languages null in both places.
            var languages = (await _loginService.GetLanguages(CancellationToken))?.ToList();
            EnvironmentVM.Languages = languages;
            if (LocalizationService != null)
            {
                LocalizationService.Languages = languages;
            }
        }

        /// <summary>
        /// Only a change of UserOpStatus routes again; OnDataLoaded catches its own exceptions, so
        /// the async void handler lets none of them escape.
        /// </summary>
        private async void OnUserChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IEnviromentViewModel.UserOpStatus))
            {
                await OnDataLoaded();
            }
        }
    }
}

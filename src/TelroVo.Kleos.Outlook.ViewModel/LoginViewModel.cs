using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The sign-in with user name, password and law firm, or through the browser. A user who
    /// asked to be remembered is signed in again without a password while the token of the last
    /// sign-in is kept.
    /// </summary>
    public class LoginViewModel : PageViewModelBase, ILoginViewModel
    {
        public const string LastUserNameKey = "LastUserNameLogged";
        public const string LastLawFirmKey = "LastLawFirmLogged";
        public const string LoginTypeKey = "LoginType";
        public const string PasswordLogin = "DaLogin";
        public const string WebLogin = "WebLogin";

        private readonly ISettingsService _settingsService;
        private readonly IStatePersister _statePersister;
        private readonly ILoginService _loginService;
        private readonly ITokenDataStore _tokenDataStore;
        private readonly IRestUriEnvironment _restUriEnvironment;
        private string _username;
        private string _lawfirm;
        private string _password;
        private bool _isCheck;
        private bool _isLoginError;
        private string _errorMessage;

        public LoginViewModel(IMessageBroker messageBroker, IEnviromentViewModel environment, ISettingsService settingsService, IStatePersister statePersister, ILoginService loginService, INavigationService navigationService, ILocalizationService localizationService, ITokenDataStore tokenDataStore)
            : base(messageBroker, navigationService, localizationService, environment)
        {
            _settingsService = settingsService;
            _statePersister = statePersister;
            _loginService = loginService;
            _tokenDataStore = tokenDataStore;

            _username = statePersister?.Load<string>(LastUserNameKey);
            _lawfirm = statePersister?.Load<string>(LastLawFirmKey);
            _isCheck = statePersister?.Load<LoginPersisterState>(EnviromentViewModel.UserInfoKey)?.AutoLogin == true;

            LoginCommand = new DelegateCommand(() => RunAsync(Login));
            LoginWebCommand = new DelegateCommand(() => RunAsync(LoginWeb));
        }

        /// <param name="restUriEnvironment">reads the firm's configuration, to tell of a newer
        /// version of the add-in before the sign-in</param>
        public LoginViewModel(IMessageBroker messageBroker, IEnviromentViewModel environment, ISettingsService settingsService, IStatePersister statePersister, ILoginService loginService, INavigationService navigationService, ILocalizationService localizationService, ITokenDataStore tokenDataStore, IRestUriEnvironment restUriEnvironment)
            : this(messageBroker, environment, settingsService, statePersister, loginService, navigationService, localizationService, tokenDataStore)
        {
            _restUriEnvironment = restUriEnvironment;
        }

        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }

        public string Lawfirm
        {
            get { return _lawfirm; }
            set { SetProperty(ref _lawfirm, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        /// <summary>
        /// Whether the user is remembered, and signed in again on the next start.
        /// </summary>
        public bool IsCheck
        {
            get { return _isCheck; }
            set { SetProperty(ref _isCheck, value); }
        }

        public bool IsLoginError
        {
            get { return _isLoginError; }
            set { SetProperty(ref _isLoginError, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public DelegateCommand LoginCommand { get; }

        /// <summary>
        /// Signs in through the browser.
        /// </summary>
        public DelegateCommand LoginWebCommand { get; }

        /// <summary>
        /// Signs a remembered user in again while the token of the last sign-in is kept.
        /// </summary>
        public override Task OnLoaded()
        {
            if (IsCheck && EnvironmentVM?.GetUserInfo() == null && HasKeptToken())
            {
                RunAsync(AutoLogin);
            }
            return base.OnLoaded();
        }

        /// <summary>
        /// Whether a token is kept for the user of the persisted sign-in, however they signed in.
        /// </summary>
        private bool HasKeptToken()
        {
            var user = _statePersister?.Load<LoginPersisterState>(EnviromentViewModel.UserInfoKey)?.User;
            return user != null && _tokenDataStore != null && _tokenDataStore.ContainKey(EnviromentViewModel.TokenKey(user));
        }

        private async Task Login()
        {
            if (_loginService == null)
            {
                return;
            }

            var username = (Username ?? string.Empty).Trim().ToLowerInvariant();
            WkContext context = null;
            string newVersion = null;
            Exception failure = null;
            await RunBusy(async () =>
            {
                try
                {
                    newVersion = await NewVersion(username);
                    if (newVersion == null)
                    {
                        context = await _loginService.LoginUser(username, Password, Lawfirm?.Trim(), CancellationToken);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    failure = exception;
                }
            });

            if (newVersion != null)
            {
                NavigateTo<OldVersionViewModel>(values: new Dictionary<string, object> { { nameof(OldVersionViewModel.NewVersion), newVersion } });
                return;
            }

            if (context == null)
            {
                IsLoginError = true;
                var message = Localize("Login_Failed", "Login failed");
                ErrorMessage = failure == null ? message : message + ": " + failure.Message;
                return;
            }

            Complete(context, PasswordLogin, username);
        }

        /// <summary>
        /// Reads the firm's configuration for the user's site (the law firm in the chosen country):
        /// when the add-in it offers is newer than this one, with a download link the user was not
        /// told of yet, keeps its download links and gives its version; else null.
        /// </summary>
        private async Task<string> NewVersion(string username)
        {
            if (_restUriEnvironment == null)
            {
                return null;
            }

            var site = AuthenticationHelper.UserContext(username, Lawfirm?.Trim(), _settingsService?.GetSettings("CountryCode") as string);
            var version = await _restUriEnvironment.KleosVersion(site, CancellationToken);
            if (!Version.TryParse(version, out var serverVersion) || serverVersion <= typeof(LoginViewModel).Assembly.GetName().Version)
            {
                return null;
            }

            var link = await _restUriEnvironment.KleosDownload(site, CancellationToken);
            if (string.IsNullOrEmpty(link) || Equals(_settingsService?.GetSettings("KleosForOutlookLinkDownload"), link))
            {
                return null;
            }

            _settingsService?.SaveSettings(link, "KleosForOutlookLinkDownload");
            _settingsService?.SaveSettings(await _restUriEnvironment.KleosServerDownload(site, CancellationToken), "KleosForOutlookLinkServerDownload");
            return version;
        }

        private async Task AutoLogin()
        {
            WkContext context = null;
            await RunBusy(async () => context = await _loginService.LoginWeb(true, CancellationToken));
            if (context != null)
            {
                Complete(context, WebLogin, Username);
            }
        }

        private async Task LoginWeb()
        {
            WkContext context = null;
            await RunBusy(async () => context = await _loginService.LoginWeb(false, CancellationToken));
            if (context != null)
            {
                Complete(context, WebLogin, context.UserName);
            }
        }

        /// <summary>
        /// Signs the user in for every window, remembers (or forgets) the user, and goes on to the
        /// check of the user's permission.
        /// </summary>
        private void Complete(WkContext context, string loginType, string username)
        {
            IsLoginError = false;
            ErrorMessage = null;
            Password = null;

            var userInfo = _statePersister?.Load<LoginPersisterState>(EnviromentViewModel.UserInfoKey) ?? new LoginPersisterState();
            userInfo.User = context;
            userInfo.AutoLogin = IsCheck;
            EnvironmentVM?.SetUserInfo(userInfo);

            if (_statePersister != null)
            {
                if (IsCheck)
                {
                    _statePersister.save(username, LastUserNameKey);
                    _statePersister.save(Lawfirm, LastLawFirmKey);
                }
                else
                {
                    _statePersister.Delete(LastUserNameKey);
                    _statePersister.Delete(LastLawFirmKey);
                }
            }

            NavigateTo<IAuthorizationViewModel>();
            _statePersister?.save(loginType, LoginTypeKey);
        }
    }
}

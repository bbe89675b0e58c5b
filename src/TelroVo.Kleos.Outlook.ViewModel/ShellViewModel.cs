/*
 * Drives the main task pane of an Outlook window on top of ShellViewModelBase. It owns the pane's
 * navigation, keeps the current mail (falling back to the environment's), and exposes the
 * signed-in user, the country and the wait texts. The tutorial and country commands push their
 * pages with the current mail, so those pages can go back to what was shown. SeeTutorialEvent from
 * the tutorial page turns the tutorial command off and on, and ChoiceCountryEvent from the country
 * page updates CountryCode. CheckToken and Logout both end by resetting the user and showing the
 * start page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The task pane of one Outlook window: it shows the pages, the signed-in user and country,
    /// and offers the tutorial, the change of country and the sign-out.
    /// </summary>
    public class ShellViewModel : ShellViewModelBase, IShellViewModel
    {
        private readonly INavigationService _navigation;
        private readonly ILoginService _loginService;
        private readonly ITokenDataStore _tokenDataStore;
        private MailItemInfo _mailItem;
        private string _countryCode;
        private bool _seeTutorialEnabled = true;
        private string _waitMessage;

        public ShellViewModel(IMessageBroker messageBroker, CultureInfo cultureInfo, INavigationService navigationService, ILocalizationService localizationService, IEnviromentViewModel environment, IStatePersister statePersister, ILoginService loginService, ITokenDataStore tokenDataStore)
            : base(messageBroker, cultureInfo, localizationService, environment, statePersister)
        {
            _navigation = navigationService;
            _loginService = loginService;
            _tokenDataStore = tokenDataStore;

            // The mail is read when the command runs, not when it is built, because MailParameters
            // is called inside the lambda.
            SeeTutorialCommand = new DelegateCommand(() => Navigate<ITutorialViewModel>(NavigationMode.Push, MailParameters()));
            ChangeCountryCommand = new DelegateCommand(() => Navigate<ISelectionCountryViewModel>(NavigationMode.Push, MailParameters()));
            LogoutCommand = new DelegateCommand(Logout);

            if (messageBroker != null)
            {
                // The tutorial page publishes false when it loads and true when it unloads, so the
                // tutorial cannot be opened on top of itself; the base Dispose disposes this
                // subscription with the others.
                AddSubscription(messageBroker.Subscribe<SeeTutorialEvent, SeeTutorialEventArgs>(args => SeeTutorialEnabled = args.Enabled));
            }

            // Done last, so the navigation service receives the shell once its commands and
            // subscriptions exist.
            _navigation?.Initialize(this);
        }

        public ISettingsService SettingService { get; private set; }

        public string UserName
        {
            // Null when there is no environment, no user info or no user; being computed, it is
            // refreshed only through the notification in OnUserChanged.
            get { return EnvironmentVM?.GetUserInfo()?.User?.UserName; }
        }

        /// <summary>
        /// The law firm's site the user is signed in to.
        /// </summary>
        public string Lawfirm
        {
            get { return EnvironmentVM?.GetUserInfo()?.User?.Site; }
        }

        public string CountryCode
        {
            get { return _countryCode; }
            set { SetProperty(ref _countryCode, value); }
        }

        public bool SeeTutorialEnabled
        {
            get { return _seeTutorialEnabled; }
            set { SetProperty(ref _seeTutorialEnabled, value); }
        }

        public string WaitMessage
        {
            get { return _waitMessage; }
            set { SetProperty(ref _waitMessage, value); }
        }

        public DelegateCommand SeeTutorialCommand { get; }

        public DelegateCommand ChangeCountryCommand { get; }

        public DelegateCommand LogoutCommand { get; }

        protected override INavigationService Navigation
        {
            get { return _navigation; }
        }

        protected override MailItemInfo CurrentMail
        {
            // The mail set through UpdateMail wins; when it is null, the environment's mail is
            // used.
            get { return _mailItem ?? EnvironmentVM?.MailItem; }
        }

        /// <summary>
        /// Takes the add-in's settings: the country, and the program's texts for it.
        /// </summary>
        public void SetServiceSettings(ISettingsService settingService)
        {
            SettingService = settingService;
            // A missing or non-string setting gives null, which leaves IsSelectionCountry false
            // and the environment untouched.
            CountryCode = settingService?.GetSettings("CountryCode") as string;
            IsSelectionCountry = !string.IsNullOrEmpty(CountryCode);
            // The stored code reaches the environment only when it has none yet, so a code already
            // set there, e.g. by the country page's Choose, is kept.
            if (!string.IsNullOrEmpty(CountryCode) && EnvironmentVM != null && string.IsNullOrEmpty(EnvironmentVM.CountryCode))
            {
                EnvironmentVM.SetCountryCode(CountryCode);
            }

            // The wait texts are localized after the service is initialized with the shell's
            // culture, so they come from the initialized service.
            LocalizationService?.Initialize(CultureInfo);
            OperationWaitMessage = Localize("Login_SignInTo", "Sign in to ");
            WaitMessage = Localize("WaitMessage", "Just a moment...");
        }

        public void SetIsBusy(bool visibility)
        {
            IsBusy = visibility;
        }

        /// <summary>
        /// Signs the user out when the token of the signed-in user is gone.
        /// </summary>
        public void CheckToken()
        {
            var user = EnvironmentVM?.GetUserInfo()?.User;
            // Returns when there is no user, no token store, or the store still holds the user's
            // token key; only a signed-in user whose key is gone is reset and sent to the start
            // page.
            if (user == null || _tokenDataStore == null || _tokenDataStore.ContainKey(EnviromentViewModel.TokenKey(user)))
            {
                return;
            }

            EnvironmentVM.ResetUserInfo();
            NavigateToStart();
        }

        protected override void UpdateMail(MailItemInfo mailItem)
        {
            _mailItem = mailItem;
            // The environment is kept in step, including the null that ForgetMail passes.
            EnvironmentVM?.UpdateMail(mailItem);
        }

        protected override void OnUserChanged()
        {
            base.OnUserChanged();
            OnPropertyChanged(nameof(UserName));
            OnPropertyChanged(nameof(Lawfirm));
        }

        protected override void OnChoiceCountry(ChoiceCountryEventArgs args)
        {
            // The base sets IsSelectionCountry from Visibility; an empty code, as published when
            // no country is saved, keeps the current CountryCode.
            base.OnChoiceCountry(args);
            if (!string.IsNullOrEmpty(args.CountryCode))
            {
                CountryCode = args.CountryCode;
            }
        }

        private IDictionary<string, object> MailParameters()
        {
            // The key is the string "MailItem", the same one NavigateToStart and the side shell
            // use.
            return new Dictionary<string, object> { { nameof(IViewModel.MailItem), CurrentMail } };
        }

        /// <summary>
        /// Being async void, nothing awaits it; a failed LogOff is published as an error message,
        /// which the base shows in the error panel with its stack trace.
        /// </summary>
        private async void Logout()
        {
            // Taken once so the finally block works on the same environment as the LogOff call.
            var environment = EnvironmentVM;
            try
            {
                if (_loginService != null)
                {
                    // Without an environment, the default CancellationToken, which never cancels,
                    // is passed.
                    await _loginService.LogOff(environment?.GetCancellationToken() ?? default);
                }
            }
            catch (Exception exception)
            {
                MessageBroker?.Publish<MessageEvent, MessageEVentPayload>(new MessageEVentPayload(exception.Message, exception.StackTrace, Status.Error));
            }
            finally
            {
                // Runs whether LogOff succeeded, failed or was skipped for lack of a login
                // service, so the user info is reset when there is an environment and the start
                // page is shown in every case.
                environment?.InvalidateCancellationToken();
                environment?.RefreshCancellationToken();
                environment?.ResetUserInfo();
                NavigateToStart();
            }
        }
    }
}

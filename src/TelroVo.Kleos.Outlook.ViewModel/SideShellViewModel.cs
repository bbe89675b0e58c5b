/*
 * Hosts the pages for one mail in a navigation service of its own, separate from the task pane's.
 * Assigning _navigationService hands the shell to that service. NavigateToViewModel stores the
 * mail as CurrentMail and shows a page with it under the "MailItem" key. GoBackCommand follows the
 * service's back stack, and IsAvailableNetwork tracks network availability through a static event
 * that Dispose unsubscribes from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Windows.Input;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The shell beside a mail being written: it shows the pages of that mail (the menu) with a
    /// navigation of its own.
    /// </summary>
    public class SideShellViewModel : ShellViewModelBase, ISideShellViewModel
    {
        private INavigationService _navigation;
        private MailItemInfo _mailItem;
        private ISideShellViewModel _sideContent;
        private bool _isDetachedWindow;
        private bool _isAvailableNetwork = true;

        public SideShellViewModel(IMessageBroker messageBroker, CultureInfo cultureInfo, INavigationService navigationService, ILocalizationService localizationService, IEnviromentViewModel environment, IStatePersister statePersister)
            : base(messageBroker, cultureInfo, localizationService, environment, statePersister)
        {
            _navigationService = navigationService;
            // CanExecute reads CanGoBack, which is false while there is no navigation service.
            GoBackCommand = new DelegateCommand(() => _navigationService?.Back(), () => CanGoBack);
            // No fallback is given, so without a localization service the text is the resource
            // path built by Localize.
            OperationWaitMessage = Localize("Login_SignInTo");
            // NetworkChange is static and keeps this instance reachable through the handler until
            // Dispose removes it; IsAvailableNetwork stays at its initial true until the first
            // change is reported.
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        /// <summary>
        /// The side shell's own navigation, which shows its pages in it.
        /// </summary>
        public INavigationService _navigationService
        {
            get { return _navigation; }
            set
            {
                // Assigning the same instance again does nothing; assigning null stores it without
                // calling Initialize.
                if (!ReferenceEquals(_navigation, value))
                {
                    _navigation = value;
                    _navigation?.Initialize(this);
                }
            }
        }

        public ISideShellViewModel SideContent
        {
            get { return _sideContent; }
            set { SetProperty(ref _sideContent, value); }
        }

        public MailItemInfo MailItem
        {
            get { return _mailItem; }
            set { SetProperty(ref _mailItem, value); }
        }

        public bool CanGoBack
        {
            get { return _navigationService?.CanGoBack ?? false; }
        }

        public ICommand GoBackCommand { get; }

        public bool IsDetachedWindow
        {
            get { return _isDetachedWindow; }
            set { SetProperty(ref _isDetachedWindow, value); }
        }

        public Action<bool> Action { get; set; }

        public bool IsAvailableNetwork
        {
            get { return _isAvailableNetwork; }
            set { SetProperty(ref _isAvailableNetwork, value); }
        }

        protected override INavigationService Navigation
        {
            get { return _navigationService; }
        }

        protected override MailItemInfo CurrentMail
        {
            // Unlike ShellViewModel, there is no fallback to the environment's mail.
            get { return _mailItem; }
        }

        /// <summary>
        /// Shows the page of T for the mail.
        /// </summary>
        public void NavigateToViewModel<T>(MailItemInfo mailItemInfo) where T : IViewModel
        {
            // Set before Navigate so CurrentMail already holds the mail while the page is shown;
            // the parameter key matches IViewModel.MailItem's name.
            MailItem = mailItemInfo;
            Navigate<T>(NavigationMode.Overwrite, new Dictionary<string, object> { { nameof(MailItem), mailItemInfo } });
        }

        public override void Dispose()
        {
            // Removed before the base Dispose, so the static event stops calling into the disposed
            // shell.
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
            base.Dispose();
        }

        protected override void UpdateMail(MailItemInfo mailItem)
        {
            // Set through the property so bindings hear of it, including the null passed when
            // several mails are selected.
            MailItem = mailItem;
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            IsAvailableNetwork = e.IsAvailable;
        }
    }
}

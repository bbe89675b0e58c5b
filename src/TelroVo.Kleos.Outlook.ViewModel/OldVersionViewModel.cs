/*
 * Shows a notice that a newer add-in version exists, and lets the user either open the download
 * link or prepare a mail carrying it before going on to the login view model. OnDataLoaded has to
 * run before the commands are used: it reads the link from settings, builds the message text and
 * decides whether the mail option is offered. NewVersion is never set here, so it must be assigned
 * before loading for the message to name a version. Cancel and OK both end on ILoginViewModel,
 * while PrepareMail stays on this page.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Tells the user that a newer version of the add-in exists: it opens the download page, or
    /// prepares a mail carrying its link, and then goes on to the sign-in.
    /// </summary>
    public class OldVersionViewModel : PageViewModelBase
    {
        private readonly ISettingsService _settingsService;
        private string _newVersion;
        /// <summary>
        /// Starts empty, so if OnDataLoaded has not run, Download only navigates and PrepareMail
        /// returns at once.
        /// </summary>
        private string _linkDownload = string.Empty;
        private string _newVersionMsg;
        private bool _buttonOkVisibility;
        private bool _prepareEmailVisibility;

        public OldVersionViewModel(IMessageBroker messageBroker, IStatePersister statePersister, ILocalizationService localizationService, INavigationService navigationService, IEnviromentViewModel environment, ISettingsService settingsService)
            : base(messageBroker, navigationService, localizationService, environment)
        {
            _settingsService = settingsService;
            // Cancel moves on to the login view model without opening the link.
            CancelCommand = new DelegateCommand(() => NavigateTo<ILoginViewModel>());
            OkCommand = new DelegateCommand(Download);
            PrepareMailCommand = new DelegateCommand(PrepareMail);
        }

        public string NewVersion
        {
            get { return _newVersion; }
            set { SetProperty(ref _newVersion, value); }
        }

        public string LinkDownload
        {
            get { return _linkDownload; }
            set { SetProperty(ref _linkDownload, value); }
        }

        public string NewVersionMsg
        {
            get { return _newVersionMsg; }
            set { SetProperty(ref _newVersionMsg, value); }
        }

        public bool ButtonOkVisibility
        {
            get { return _buttonOkVisibility; }
            set { SetProperty(ref _buttonOkVisibility, value); }
        }

        public bool PrepareEmailVisibility
        {
            get { return _prepareEmailVisibility; }
            set { SetProperty(ref _prepareEmailVisibility, value); }
        }

        public DelegateCommand CancelCommand { get; }

        public DelegateCommand OkCommand { get; }

        public DelegateCommand PrepareMailCommand { get; }

        public override Task OnDataLoaded()
        {
            // A null settings service, a missing setting or a non-string value all give an empty
            // link, which hides the mail option.
            LinkDownload = _settingsService?.GetSettings("KleosForOutlookLinkDownload") as string ?? string.Empty;
            NewVersionMsg = string.Format(Localize("KeyNewVersionAvailable", "The version {0} of the add-in is available."), NewVersion);
            ButtonOkVisibility = true;
            // The mail option needs both a link and a wrapped mail item; PrepareMail checks both
            // again because the command runs whatever this flag says.
            PrepareEmailVisibility = !string.IsNullOrEmpty(LinkDownload) && MailItem?.MailItemWrappedInfo != null;
            return base.OnDataLoaded();
        }

        private void Download()
        {
            if (!string.IsNullOrEmpty(LinkDownload))
            {
                try
                {
                    // Any exception from Process.Start is passed to ReportError, so the navigation
                    // below still happens.
                    Process.Start(LinkDownload);
                }
                catch (Exception exception)
                {
                    ReportError(exception);
                }
            }
            NavigateTo<ILoginViewModel>();
        }

        /// <summary>
        /// Opens a new mail whose body carries the download link, to send it to whoever installs
        /// the add-in.
        /// </summary>
        private void PrepareMail()
        {
            var wrapped = MailItem?.MailItemWrappedInfo;
            if (wrapped == null || string.IsNullOrEmpty(LinkDownload))
            {
                return;
            }

            // {0} takes NewVersion and {1} the link, so version 2.1 gives a body naming 2.1 and
            // then the download address.
            var body = string.Format(Localize("KeyNewVersionMailBody", "The version {0} of the add-in can be downloaded from {1}"), NewVersion, LinkDownload);
            wrapped.NewPreparedEmail(body, Localize("KeyNewVersionMailSubject", "New version of the Outlook add-in"));
        }
    }
}

/*
 * Backs a window showing an already filed mail, with the action menu at its side. On load it
 * copies the mail into bindable properties, strips blank lines from the body and cuts it to
 * length, and formats the date in the page's culture. It then builds the side shell and navigates
 * it to the menu with the mail. It watches the environment while loaded and closes the window when
 * the user becomes not logged, and it unhooks that watch on unload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// A new mail already filed, shown in its own window: what it holds, and beside it the menu
    /// of what can be done for it. The window closes when the user signs out.
    /// </summary>
    public class NewMailFiledViewModel : PageViewModelBase, INewMailFiledViewModel
    {
        public const int MaxBodyLength = 1000;
        /// <summary>
        /// Appended after a cut, so a shown body can reach 1005 characters.
        /// </summary>
        public const string CutMark = "[...]";

        private readonly IWindowService _windowService;
        private readonly CultureInfo _cultureInfo;
        private string _mailSubject;
        private RecipientInfo _mailSender;
        private IEnumerable<RecipientInfo> _mailRecipients;
        private IEnumerable<RecipientInfo> _mailCC;
        private IEnumerable<RecipientInfo> _mailBCC;
        private IEnumerable<AttachmentsInfo> _mailAttachments;
        private string _mailBody;
        private string _mailDate;
        private ISideShellViewModel _sideContent;

        public NewMailFiledViewModel(IMessageBroker messageBroker, ILocalizationService localizationService, INavigationService navigationService, IEnviromentViewModel environment, IWindowService windowService, CultureInfo cultureInfo = null)
            : base(messageBroker, navigationService, localizationService, environment, windowService)
        {
            _windowService = windowService;
            _cultureInfo = cultureInfo;
            // With no window service the command does nothing.
            CloseCommand = new DelegateCommand(() => _windowService?.Close());
        }

        public string MailSubject
        {
            get { return _mailSubject; }
            set { SetProperty(ref _mailSubject, value); }
        }

        public RecipientInfo MailSender
        {
            get { return _mailSender; }
            set { SetProperty(ref _mailSender, value); }
        }

        public IEnumerable<RecipientInfo> MailRecipients
        {
            get { return _mailRecipients; }
            set { SetProperty(ref _mailRecipients, value); }
        }

        public IEnumerable<RecipientInfo> MailCC
        {
            get { return _mailCC; }
            set { SetProperty(ref _mailCC, value); }
        }

        public IEnumerable<RecipientInfo> MailBCC
        {
            get { return _mailBCC; }
            set { SetProperty(ref _mailBCC, value); }
        }

        public IEnumerable<AttachmentsInfo> MailAttachments
        {
            get { return _mailAttachments; }
            set { SetProperty(ref _mailAttachments, value); }
        }

        public string MailBody
        {
            get { return _mailBody; }
            set { SetProperty(ref _mailBody, value); }
        }

        public string MailDate
        {
            get { return _mailDate; }
            set { SetProperty(ref _mailDate, value); }
        }

        /// <summary>
        /// The shell beside the mail, showing its menu.
        /// </summary>
        public ISideShellViewModel SideContent
        {
            get { return _sideContent; }
            set { SetProperty(ref _sideContent, value); }
        }

        public DelegateCommand CloseCommand { get; }

        public override Task OnLoaded()
        {
            // With no mail the shown fields keep their previous values, and the menu is still
            // opened with a null mail.
            var mail = MailItem;
            if (mail != null)
            {
                MailSubject = mail.Subject;
                MailSender = mail.From;
                MailRecipients = mail.TO;
                MailCC = mail.CC;
                MailBCC = mail.BCC;
                MailAttachments = mail.Attachments;
                // Blank lines are removed before the cut, so the 1000 characters are counted on
                // the compacted text.
                MailBody = BodyHandler(WithoutBlankLines(mail.Body));
                // An unset date shows as empty instead of the minimum date. "g" is the culture's
                // short date with short time.
                MailDate = mail.MailDate == default(DateTime) ? string.Empty : mail.MailDate.ToString("g", Culture);
            }

            SideContent = NavigationService?.GetSideShellViewModel<ISideShellViewModel>(Culture);
            SideContent?.NavigateToViewModel<IMenuViewModel>(mail);

            // Events only come from an environment that implements INotifyPropertyChanged;
            // otherwise no sign-out closes the window.
            if (EnvironmentVM is INotifyPropertyChanged notifier)
            {
                // Removing before adding keeps a single handler when the page is loaded more than
                // once. Removing one that is not attached does nothing.
                notifier.PropertyChanged -= OnEnvironmentChanged;
                notifier.PropertyChanged += OnEnvironmentChanged;
            }
            return base.OnLoaded();
        }

        public override Task OnUnloaded()
        {
            if (EnvironmentVM is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged -= OnEnvironmentChanged;
            }
            return base.OnUnloaded();
        }

        /// <summary>
        /// The body as shown: cut after its first thousand characters.
        /// </summary>
        public string BodyHandler(string body)
        {
            // Null and bodies up to the limit come back unchanged. For example, 1000 characters
            // stay as they are, while 1500 become the first 1000 plus "[...]".
            if (body == null || body.Length <= MaxBodyLength)
            {
                return body;
            }
            return body.Substring(0, MaxBodyLength) + CutMark;
        }

        private CultureInfo Culture
        {
            // The culture comes from the constructor argument first, then the localization
            // service, then the current UI culture.
            get { return _cultureInfo ?? LocalizationService?.CultureInfo ?? CultureInfo.CurrentUICulture; }
        }

        private static string WithoutBlankLines(string body)
        {
            if (body == null)
            {
                return null;
            }

            // "\r\n" is turned into "\n" first so no stray "\r" is left at line ends. Lines of
            // only whitespace are dropped. For example, "a\r\n\r\n  \nb" becomes "a" and "b" on
            // two lines.
            var lines = body.Replace("\r\n", "\n").Split('\n').Where(x => !string.IsNullOrWhiteSpace(x));
            return string.Join(System.Environment.NewLine, lines);
        }

        private void OnEnvironmentChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of UserOpStatus to NotLogged counts; other statuses and other
            // properties are ignored.
            if (e.PropertyName == nameof(IEnviromentViewModel.UserOpStatus) && EnvironmentVM.UserOpStatus == UserStatus.NotLogged)
            {
                RunOnUi(() => _windowService?.Close());
            }
        }
    }
}

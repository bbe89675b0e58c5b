using System;
using System.Collections.Generic;
using System.Threading;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The state every page and window of the add-in shares: the signed-in user, the mail selected
    /// in Outlook, the country and languages, and the cancellation of the calls under way.
    /// </summary>
    public class EnviromentViewModel : ViewModelBase, IEnviromentViewModel, IDisposable
    {
        public const string UserInfoKey = "ILoginViewModel";

        private readonly IStatePersister _statePersister;
        private readonly IMessageBroker _messageBroker;
        private readonly ITokenDataStore _tokenDataStore;
        private readonly object _lock = new object();
        private LoginPersisterState _userInfo;
        private UserStatus _userOpStatus = UserStatus.NotLogged;
        private MailItemInfo _mailItem;
        private string _countryCode;
        private IEnumerable<LanguageInfo> _languages;
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public EnviromentViewModel(IStatePersister statePersister, IMessageBroker messageBroker, ITokenDataStore tokenDataStore)
        {
            _statePersister = statePersister;
            _messageBroker = messageBroker;
            _tokenDataStore = tokenDataStore;
        }

        public event EventHandler<MailEventArgs> MailSent;

        public UserStatus UserOpStatus
        {
            get { return _userOpStatus; }
            private set { SetProperty(ref _userOpStatus, value); }
        }

        public MailItemInfo MailItem
        {
            get { return _mailItem; }
            private set { SetProperty(ref _mailItem, value); }
        }

        public IEnumerable<LanguageInfo> Languages
        {
            get { return _languages; }
            set { SetProperty(ref _languages, value); }
        }

        public string CountryCode
        {
            get { return _countryCode; }
            private set { SetProperty(ref _countryCode, value); }
        }

        /// <summary>
        /// Hands the mail to whoever sends it (the add-in), filed into the case and folder.
        /// </summary>
        public void SendMail(MailItemInfo mailItem, int caseID, int folderID)
        {
            if (mailItem == null)
            {
                return;
            }

            mailItem.CaseID = caseID;
            mailItem.FolderID = folderID;
            MailSent?.Invoke(this, new MailEventArgs { MailInfo = mailItem });
        }

        public void UpdateMail(MailItemInfo mailItem)
        {
            MailItem = mailItem;
        }

        public LoginPersisterState GetUserInfo()
        {
            return _userInfo;
        }

        /// <summary>
        /// Signs the user in for every window; the login is kept for the next session.
        /// </summary>
        public void SetUserInfo(LoginPersisterState userInfo)
        {
            _userInfo = userInfo;
            if (userInfo != null)
            {
                _statePersister?.save(userInfo, UserInfoKey);
            }
            UserOpStatus = userInfo != null ? UserStatus.Idle : UserStatus.NotLogged;
        }

        /// <summary>
        /// Signs the user out: the kept login and the user's token are forgotten.
        /// </summary>
        public void ResetUserInfo()
        {
            var user = _userInfo?.User;
            _userInfo = null;
            _statePersister?.Delete(UserInfoKey);
            if (user != null)
            {
                _tokenDataStore?.Delete(TokenKey(user));
            }
            _userOpStatus = UserStatus.NotLogged;
            OnPropertyChanged(nameof(UserOpStatus));
        }

        public CancellationToken GetCancellationToken()
        {
            lock (_lock)
            {
                return _cancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// Cancels every call started with a token handed out so far; nothing is busy any more.
        /// </summary>
        public void InvalidateCancellationToken()
        {
            lock (_lock)
            {
                _cancellationTokenSource.Cancel();
            }
            _messageBroker?.Publish<BusyEvent, bool>(false);
        }

        /// <summary>
        /// After a cancellation, hands out a new token for the calls to come.
        /// </summary>
        public void RefreshCancellationToken()
        {
            lock (_lock)
            {
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = new CancellationTokenSource();
                }
            }
        }

        public void SetCountryCode(string countryCode)
        {
            CountryCode = countryCode;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// The key of a user's token in the token store: user name at site.
        /// </summary>
        public static string TokenKey(WkContext user)
        {
            return user.UserName + "@" + user.Site;
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// What the task pane's shell and the side shell share: the page shown, the user's state, the
    /// busy indicator, the error panel, and the hand-over of Outlook's selection to the pages.
    /// </summary>
    public abstract class ShellViewModelBase : ViewModelBase, IFrame, IDisposable
    {
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        private IViewModel _content;
        private bool _isBusy;
        private bool _isOnError;
        private bool _showDetails;
        private string _errorMessage;
        private string _errorDetails;
        private bool _isSelectionCountry;
        private string _operationWaitMessage;

        protected ShellViewModelBase(IMessageBroker messageBroker, CultureInfo cultureInfo, ILocalizationService localizationService, IEnviromentViewModel environment, IStatePersister statePersister)
        {
            MessageBroker = messageBroker;
            CultureInfo = cultureInfo;
            LocalizationService = localizationService;
            EnvironmentVM = environment;
            StatePersister = statePersister;

            DiscardErrorCommand = new DelegateCommand(() =>
            {
                IsOnError = false;
                ShowDetails = false;
            });
            SeeDetailsCommand = new DelegateCommand(() => ShowDetails = !ShowDetails);

            if (messageBroker != null)
            {
                _subscriptions.Add(messageBroker.Subscribe<BusyEvent, bool>(busy => IsBusy = busy));
                _subscriptions.Add(messageBroker.Subscribe<ChoiceCountryEvent, ChoiceCountryEventArgs>(OnChoiceCountry));
                _subscriptions.Add(messageBroker.Subscribe<MessageEvent, MessageEVentPayload>(OnMessage));
            }

            if (environment is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += OnEnvironmentChanged;
            }
        }

        public ILocalizationService LocalizationService { get; }

        public IEnviromentViewModel EnvironmentVM { get; }

        public IViewModel Content
        {
            get { return _content; }
            set { SetProperty(ref _content, value); }
        }

        public bool IsLogged
        {
            get { return EnvironmentVM?.GetUserInfo() != null; }
        }

        public bool IsNotLogged
        {
            get { return !IsLogged; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public bool IsOnError
        {
            get { return _isOnError; }
            set { SetProperty(ref _isOnError, value); }
        }

        /// <summary>
        /// Whether the error panel shows the error's details.
        /// </summary>
        public bool ShowDetails
        {
            get { return _showDetails; }
            set { SetProperty(ref _showDetails, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public string ErrorDetails
        {
            get { return _errorDetails; }
            set { SetProperty(ref _errorDetails, value); }
        }

        /// <summary>
        /// Whether a country is chosen, so that its flag is shown.
        /// </summary>
        public bool IsSelectionCountry
        {
            get { return _isSelectionCountry; }
            set { SetProperty(ref _isSelectionCountry, value); }
        }

        public string OperationWaitMessage
        {
            get { return _operationWaitMessage; }
            set { SetProperty(ref _operationWaitMessage, value); }
        }

        public ICommand DiscardErrorCommand { get; set; }

        public ICommand SeeDetailsCommand { get; set; }

        protected IMessageBroker MessageBroker { get; }

        protected CultureInfo CultureInfo { get; }

        protected IStatePersister StatePersister { get; }

        protected abstract INavigationService Navigation { get; }

        /// <summary>
        /// The mail selected in the shell's window changed: the pages hear of it; when the page
        /// shown does not move on by itself, the shell starts over for the new mail.
        /// </summary>
        public void NotifyMailItemChanged(MailItemInfo mailItem)
        {
            UpdateMail(mailItem);
            var shown = Content;
            MessageBroker?.Publish<MailItemChangedEvent, MailItemInfo>(mailItem);
            if (shown != null && ReferenceEquals(shown, Content))
            {
                NavigateToStart();
            }
        }

        /// <summary>
        /// Several mails are selected together in the shell's window, so no single mail is current: the pages
        /// hear of them; when the page shown does not move on by itself and the user may file, the courtesy
        /// page leads them on to their filing.
        /// </summary>
        public void NotifyMultipleMailItemSelected(MailItemInfo[] mailItemsInfo)
        {
            ForgetMail();
            var shown = Content;
            MessageBroker?.Publish<MultipleMailItemSelectedEvent, MailItemInfo[]>(mailItemsInfo);
            if (ReferenceEquals(shown, Content) && CanFile)
            {
                Navigate<ICourtesyViewModel>(NavigationMode.Overwrite, new Dictionary<string, object> { { nameof(CourtesyViewModel.MultipleMailItemSelected), mailItemsInfo } });
            }
        }

        /// <summary>
        /// Shows the start page, which chooses where the current mail begins.
        /// </summary>
        public void NavigateToStart(NavigationMode mode = NavigationMode.Overwrite)
        {
            Navigate<IChoiceScenarioViewModel>(mode, new Dictionary<string, object> { { nameof(IViewModel.MailItem), CurrentMail } });
        }

        /// <summary>
        /// No single mail is selected: none is current any more. The page telling why the selection cannot be
        /// worked on is shown to a user who may file; else the page shown (the tutorial, the sign-in, the check
        /// of the permission) stays.
        /// </summary>
        public void NavigateToCourtesyView(CourtesyStatus? status = null)
        {
            ForgetMail();
            if (!CanFile)
            {
                return;
            }

            Navigate<ICourtesyViewModel>(NavigationMode.Overwrite, new Dictionary<string, object>
            {
                { nameof(IViewModel.MailItem), CurrentMail },
                { "Status", status ?? CourtesyStatus.WaitingForInformation }
            });
        }

        public virtual void Dispose()
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }
            _subscriptions.Clear();

            if (EnvironmentVM is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged -= OnEnvironmentChanged;
            }
        }

        /// <summary>
        /// Whether a user is signed in with the permission for documents.
        /// </summary>
        private bool CanFile
        {
            get { return EnvironmentVM?.GetUserInfo()?.HasAuthorizionForDocuments == true; }
        }

        /// <summary>
        /// The mail of the shell's window.
        /// </summary>
        protected abstract MailItemInfo CurrentMail { get; }

        protected abstract void UpdateMail(MailItemInfo mailItem);

        /// <summary>
        /// No single mail is current: neither the shell nor the page shown keeps one.
        /// </summary>
        private void ForgetMail()
        {
            UpdateMail(null);
            if (Content != null)
            {
                Content.MailItem = null;
            }
        }

        protected void AddSubscription(IDisposable subscription)
        {
            _subscriptions.Add(subscription);
        }

        protected void Navigate<T>(NavigationMode mode, IDictionary<string, object> parameters) where T : IViewModel
        {
            Navigation?.NavigateToViewModel<T, IDictionary<string, object>>(parameters, mode);
        }

        protected string Localize(string key, string fallbackValue = null)
        {
            var path = PageViewModelBase.ResourcesRoot + key + "/";
            return LocalizationService != null ? LocalizationService.LocalizedString(path, fallbackValue) : fallbackValue ?? path;
        }

        /// <summary>
        /// The user signed in or out.
        /// </summary>
        protected virtual void OnUserChanged()
        {
            OnPropertyChanged(nameof(IsLogged));
            OnPropertyChanged(nameof(IsNotLogged));
        }

        protected virtual void OnChoiceCountry(ChoiceCountryEventArgs args)
        {
            IsSelectionCountry = args.Visibility;
        }

        private void OnMessage(MessageEVentPayload payload)
        {
            if (payload.Status == Status.Error || payload.Status == Status.Faulted)
            {
                ErrorMessage = payload.Message;
                ErrorDetails = payload.StackTrace;
                IsOnError = true;
                ShowDetails = true;
            }
        }

        private void OnEnvironmentChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IEnviromentViewModel.UserOpStatus))
            {
                OnUserChanged();
            }
        }
    }
}

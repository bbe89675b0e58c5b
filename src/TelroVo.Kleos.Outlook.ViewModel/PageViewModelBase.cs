using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// What every page of the task pane shares: its mail, the services it talks through, the
    /// dispatcher of its view, its broker subscriptions and the way it reports errors.
    /// </summary>
    public abstract class PageViewModelBase : ViewModelBase, IViewModel, IUserInterfaceObserver, IPageViewModel, IDisposable
    {
        public const string ResourcesRoot = "Resources/Kleos.Outlook.AddIn/";
        private static readonly TimeSpan DebounceDelay = TimeSpan.FromMilliseconds(500);

        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        private readonly List<IDisposable> _lifetimeSubscriptions = new List<IDisposable>();
        private readonly IWindowService _windowService;
        private MailItemInfo _mailItem;
        private bool _isDetachedWindow;

        protected PageViewModelBase(IMessageBroker messageBroker, INavigationService navigationService, ILocalizationService localizationService, IEnviromentViewModel environment, IWindowService windowService = null)
        {
            MessageBroker = messageBroker;
            NavigationService = navigationService;
            LocalizationService = localizationService;
            EnvironmentVM = environment;
            _windowService = windowService;
            GoBackCommand = new DelegateCommand(GoBack, () => CanGoBack);
        }

        public IEnviromentViewModel EnvironmentVM { get; }

        /// <summary>
        /// The mail the page works on; until one is given, the mail selected in Outlook.
        /// </summary>
        public virtual MailItemInfo MailItem
        {
            get { return _mailItem ?? EnvironmentVM?.MailItem; }
            set { SetProperty(ref _mailItem, value); }
        }

        public Action<bool> Action { get; set; }

        public bool IsDetachedWindow
        {
            get { return _isDetachedWindow; }
            set
            {
                if (SetProperty(ref _isDetachedWindow, value))
                {
                    OnPropertyChanged(nameof(CanGoBack));
                }
            }
        }

        public virtual bool CanGoBack
        {
            get { return (IsDetachedWindow && _windowService != null) || (NavigationService?.CanGoBack ?? false); }
        }

        public ICommand GoBackCommand { get; }

        public object Dispatcher { get; set; }

        protected IMessageBroker MessageBroker { get; }

        protected INavigationService NavigationService { get; }

        protected ILocalizationService LocalizationService { get; }

        protected CancellationToken CancellationToken
        {
            get { return EnvironmentVM?.GetCancellationToken() ?? CancellationToken.None; }
        }

        public virtual Task OnLoaded()
        {
            return Task.CompletedTask;
        }

        public virtual Task OnDataLoaded()
        {
            return Task.CompletedTask;
        }

        public virtual Task OnUnloaded()
        {
            UnsubscribeAll();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hears an event of the broker until the page is unloaded; the handler runs on the page's
        /// dispatcher.
        /// </summary>
        protected void Subscribe<TEvent, TPayload>(Action<TPayload> handler)
        {
            if (MessageBroker != null)
            {
                _subscriptions.Add(MessageBroker.Subscribe<TEvent, TPayload>(payload => RunOnUi(() => handler(payload))));
            }
        }

        /// <summary>
        /// Hears an event of the broker for as long as the page lives, also while another page it
        /// opened is shown (the pages that answer it publish their choice there).
        /// </summary>
        protected void SubscribeForLifetime<TEvent, TPayload>(IMessageBroker messageBroker, Action<TPayload> handler)
        {
            if (messageBroker != null)
            {
                _lifetimeSubscriptions.Add(messageBroker.Subscribe<TEvent, TPayload>(payload => RunOnUi(() => handler(payload))));
            }
        }

        public virtual void Dispose()
        {
            UnsubscribeAll();
            foreach (var subscription in _lifetimeSubscriptions)
            {
                subscription.Dispose();
            }
            _lifetimeSubscriptions.Clear();
        }

        protected void UnsubscribeAll()
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }
            _subscriptions.Clear();
        }

        /// <summary>
        /// Runs the action at once when no dispatcher is attached or when on its thread, else queues
        /// it there.
        /// </summary>
        protected void RunOnUi(Action action)
        {
            var dispatcher = Dispatcher as Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Runs the work a moment after the last of a series of calls (a search as the user types),
        /// on the page's dispatcher.
        /// </summary>
        protected void Debounce(ref DispatcherTimer timer, Func<Task> work)
        {
            if (timer == null)
            {
                var created = new DispatcherTimer(DispatcherPriority.Background, Dispatcher as Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher)
                {
                    Interval = DebounceDelay
                };
                created.Tick += (sender, args) =>
                {
                    created.Stop();
                    RunAsync(work);
                };
                timer = created;
            }
            timer.Stop();
            timer.Start();
        }

        /// <summary>
        /// Runs a command's work; a failure is reported to the shell instead of escaping.
        /// </summary>
        protected async void RunAsync(Func<Task> work)
        {
            try
            {
                await work();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                ReportError(exception);
            }
        }

        /// <summary>
        /// Runs the work with the shell's busy indicator on.
        /// </summary>
        protected async Task RunBusy(Func<Task> work)
        {
            MessageBroker?.Publish<BusyEvent, bool>(true);
            try
            {
                await work();
            }
            finally
            {
                MessageBroker?.Publish<BusyEvent, bool>(false);
            }
        }

        protected void ReportError(Exception exception)
        {
            MessageBroker?.Publish<MessageEvent, MessageEVentPayload>(new MessageEVentPayload(exception.Message, exception.StackTrace, Status.Error));
        }

        /// <summary>
        /// The program's text under the key, or the fallback (else the key's path) when it has none.
        /// </summary>
        protected string Localize(string key, string fallbackValue = null)
        {
            var path = ResourcesRoot + key + "/";
            return LocalizationService != null ? LocalizationService.LocalizedString(path, fallbackValue) : fallbackValue ?? path;
        }

        /// <summary>
        /// Shows the page of T for this page's mail; the values are set on the new page's
        /// properties of the same names.
        /// </summary>
        protected void NavigateTo<T>(NavigationMode mode = NavigationMode.Overwrite, IDictionary<string, object> values = null) where T : IViewModel
        {
            var parameters = values != null ? new Dictionary<string, object>(values) : new Dictionary<string, object>();
            if (!parameters.ContainsKey(nameof(MailItem)))
            {
                parameters[nameof(MailItem)] = MailItem;
            }
            NavigationService?.NavigateToViewModel<T, IDictionary<string, object>>(parameters, mode);
        }

        /// <summary>
        /// Leaves the page: a detached window closes, a page in the task pane goes back.
        /// </summary>
        protected void GoBack()
        {
            if (IsDetachedWindow && _windowService != null)
            {
                _windowService.Close();
            }
            else
            {
                NavigationService?.Back();
            }
        }
    }
}

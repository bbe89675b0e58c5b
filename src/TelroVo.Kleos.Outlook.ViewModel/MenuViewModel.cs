/*
 * Serves as the page of actions for a filed mail. The constructor builds commands that push the
 * activity, appointment, task and follow-up pages, or return to case search. It also subscribes
 * for its lifetime to the events those pages publish once they have created something, setting the
 * matching flags and the creation time. Each load resubscribes to the selection of several mails,
 * which the booking and back commands pass on. After the data loads, it works out the case name,
 * whether activities can be booked and whether a follow-up may be added. It may then open the
 * next-steps wizard, with the injected step view models as its pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The actions on a filed mail: book an activity, add an appointment, a task or a follow-up,
    /// or file it again; it tells which entities were created for it.
    /// </summary>
    public class MenuViewModel : PageViewModelBase, IMenuViewModel
    {
        private readonly ITimesheetService _timesheetService;
        private readonly IFollowUpService _followUpService;
        /// <summary>
        /// The same instances are reused as the wizard's pages in OpenNextSteps, each given this
        /// page's MailItem first.
        /// </summary>
        private readonly IBookActivityViewModel _bookActivity;
        private readonly ITaskViewModel _task;
        private readonly IAppointmentViewModel _appointment;
        private bool _enableFollowUpButton;
        private bool _isAutomaticallyNextStep;
        private bool _enableFollowUpButtonFinal;
        /// <summary>
        /// Starts true, so booking stays enabled until the timesheet service answers in
        /// OnDataLoaded, or for good when there is no service.
        /// </summary>
        private bool _canBookActivity = true;
        private string _caseFullName;
        private bool _isEntityCreated;
        private DateTime _entityCreationDate;
        private bool _multipleEntity;
        private bool _isEntityCreatedAppointment;
        private bool _isEntityCreatedTask;
        private bool _isEntityCreatedActivity;
        private MailItemInfo[] _multipleMailItemSelected;

        public MenuViewModel(IMessageBroker messageBroker, IStatePersister statePersister, INavigationService navigationService, ILocalizationService localizationService, IFolderService folderService, IEnviromentViewModel environment, IOptionService optionService, ITimesheetService timesheetService, IBookActivityViewModel bookActivity, ITaskViewModel task, IAppointmentViewModel appointment, IFollowUpService followUpService, IWindowService windowService = null)
            : base(messageBroker, navigationService, localizationService, environment, windowService)
        {
            _timesheetService = timesheetService;
            _followUpService = followUpService;
            _bookActivity = bookActivity;
            _task = task;
            _appointment = appointment;

            // The can-execute check reads CanBookActivity, whose setter raises
            // RaiseCanExecuteChanged so the button follows it. Selection hands over the mails
            // chosen together.
            BookActivityCommand = new DelegateCommand(() => NavigateTo<IBookActivityViewModel>(NavigationMode.Push, Selection()), () => CanBookActivity);
            // These three push their page with no parameters; the page gets the mail through
            // navigation alone.
            AddAppointmentCommand = new DelegateCommand(() => NavigateTo<IAppointmentViewModel>(NavigationMode.Push));
            NewTaskCommand = new DelegateCommand(() => NavigateTo<ITaskViewModel>(NavigationMode.Push));
            AddFollowUpCommand = new DelegateCommand(() => NavigateTo<IFollowUpViewModel>(NavigationMode.Push));
            // Overwrite replaces this page with case search rather than stacking on it, carrying
            // the selection back.
            NavigateBackCommand = new DelegateCommand(() => NavigateTo<ISearchCasesViewModel>(NavigationMode.Overwrite, Selection()));

            // The activity pages this one opens publish what they created while it is unloaded,
            // so it hears of it for as long as it lives.
            SubscribeForLifetime<AppointmentCreatedEvent, AppointmentCreatedEventArgs>(messageBroker, args =>
            {
                // The kind flag is set before EntityCreated, which also sets IsEntityCreated and
                // the time of the event.
                IsEntityCreatedAppointment = true;
                EntityCreated(args);
            });
            SubscribeForLifetime<TaskCreatedEvent, TaskCreatedEventArgs>(messageBroker, args =>
            {
                IsEntityCreatedTask = true;
                EntityCreated(args);
            });
            SubscribeForLifetime<ActivityBookedEvent, ActivityBookedEventArgs>(messageBroker, args =>
            {
                IsEntityCreatedActivity = true;
                EntityCreated(args);
            });
            SubscribeForLifetime<FollowUpCreatedEvent, FollowUpCreatedEventArgs>(messageBroker, args =>
            {
                // Only one follow-up per mail is offered, so the button is turned off once one is
                // made; no kind flag exists for follow-ups.
                EnableFollowUpButtonFinal = false;
                EntityCreated(args);
            });
            SubscribeForLifetime<MultipleEntityEvent, MultipleEntityEventArgs>(messageBroker, args =>
            {
                // A null dictionary is read as empty, which turns every kind flag off.
                var saved = args.SavedEntity ?? new Dictionary<string, bool>();
                MultipleEntity = true;
                // Keys are view model names. A missing key counts as not saved, as does a false
                // value. For example, {"TaskViewModel": true} sets only the task flag.
                IsEntityCreatedAppointment = IsSaved(saved, "AppointmentViewModel");
                IsEntityCreatedTask = IsSaved(saved, "TaskViewModel");
                IsEntityCreatedActivity = IsSaved(saved, "BookActivityViewModel");
                // Unlike the single-entity handlers, this can set IsEntityCreated back to false,
                // and it leaves EntityCreationDate unchanged.
                IsEntityCreated = IsEntityCreatedAppointment || IsEntityCreatedTask || IsEntityCreatedActivity;
            });
        }

        /// <summary>
        /// Whether a follow-up may be added to the mail at all.
        /// </summary>
        public bool EnableFollowUpButton
        {
            get { return _enableFollowUpButton; }
            set { SetProperty(ref _enableFollowUpButton, value); }
        }

        /// <summary>
        /// Whether the further steps open by themselves once the mail is filed, as they do for a
        /// mail written with them asked for.
        /// </summary>
        public bool IsAutomaticallyNextStep
        {
            get { return _isAutomaticallyNextStep; }
            set { SetProperty(ref _isAutomaticallyNextStep, value); }
        }

        /// <summary>
        /// Whether a follow-up can be added now: allowed, and none made for the mail yet.
        /// </summary>
        public bool EnableFollowUpButtonFinal
        {
            get { return _enableFollowUpButtonFinal; }
            set { SetProperty(ref _enableFollowUpButtonFinal, value); }
        }

        /// <summary>
        /// Whether the firm has activity types that can be booked.
        /// </summary>
        public bool CanBookActivity
        {
            get { return _canBookActivity; }
            set
            {
                // The command is told only when SetProperty reports a change, so setting the same
                // value again does not refresh the button.
                if (SetProperty(ref _canBookActivity, value))
                {
                    BookActivityCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string CaseFullName
        {
            get { return _caseFullName; }
            set { SetProperty(ref _caseFullName, value); }
        }

        public bool IsEntityCreated
        {
            get { return _isEntityCreated; }
            set { SetProperty(ref _isEntityCreated, value); }
        }

        public DateTime EntityCreationDate
        {
            get { return _entityCreationDate; }
            set { SetProperty(ref _entityCreationDate, value); }
        }

        public bool MultipleEntity
        {
            get { return _multipleEntity; }
            set { SetProperty(ref _multipleEntity, value); }
        }

        public bool IsEntityCreatedAppointment
        {
            get { return _isEntityCreatedAppointment; }
            set { SetProperty(ref _isEntityCreatedAppointment, value); }
        }

        public bool IsEntityCreatedTask
        {
            get { return _isEntityCreatedTask; }
            set { SetProperty(ref _isEntityCreatedTask, value); }
        }

        public bool IsEntityCreatedActivity
        {
            get { return _isEntityCreatedActivity; }
            set { SetProperty(ref _isEntityCreatedActivity, value); }
        }

        public MailItemInfo[] MultipleMailItemSelected
        {
            get { return _multipleMailItemSelected; }
            set { SetProperty(ref _multipleMailItemSelected, value); }
        }

        public DelegateCommand BookActivityCommand { get; }

        public DelegateCommand AddAppointmentCommand { get; }

        public DelegateCommand NewTaskCommand { get; }

        public DelegateCommand AddFollowUpCommand { get; }

        public DelegateCommand NavigateBackCommand { get; }

        public override Task OnLoaded()
        {
            // The load-time subscriptions are cleared first, so the selection handler is added
            // afresh on every load.
            UnsubscribeAll();
            Subscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(mails => MultipleMailItemSelected = mails);
            return base.OnLoaded();
        }

        public override async Task OnDataLoaded()
        {
            try
            {
                var caseInfo = MailItem?.AdditionalInfo?.CaseDTO;
                // For example, Reference "A1" and Name "Lease" give "A1 - Lease". With no case
                // info the name is empty, not null.
                CaseFullName = caseInfo == null ? string.Empty : caseInfo.Reference + " - " + caseInfo.Name;

                if (_timesheetService != null)
                {
                    // Any firm answer replaces the initial true. The setter then re-evaluates
                    // BookActivityCommand.
                    CanBookActivity = await _timesheetService.ContainsTSActivityTypeTimeBasedOrFlat(CancellationToken);
                }

                // EnableFollowUpButton must already be set by whoever opens the page, as it is
                // read here only once per data load.
                var followUpAllowed = EnableFollowUpButton && MailItem != null;
                // NotCheckFollowUp skips the server check, as does a missing service, leaving the
                // follow-up allowed.
                if (followUpAllowed && !MailItem.NotCheckFollowUp && _followUpService != null)
                {
                    var followUps = await _followUpService.GetDocumentFollowUps(MailItem.DocumentId, CancellationToken);
                    // A null or empty list allows a follow-up; any existing follow-up for the
                    // document forbids it.
                    followUpAllowed = followUps == null || !followUps.Any();
                }
                EnableFollowUpButtonFinal = followUpAllowed;

                // ShowAdditionalSteps is written onto the mail's AdditionalInfo when the new-mail
                // page files it, so a mail filed with further steps asked for opens the wizard
                // here.
                if (IsAutomaticallyNextStep || MailItem?.AdditionalInfo?.ShowAdditionalSteps == true)
                {
                    OpenNextSteps();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Cancellation is dropped silently above; any other failure is reported and leaves
                // the properties set so far.
                ReportError(exception);
            }
        }

        /// <summary>
        /// Opens the wizard of the further steps: booking an activity (when the firm has activity
        /// types), an appointment and a task for the mail.
        /// </summary>
        private void OpenNextSteps()
        {
            // Steps go in a fixed order: activity, appointment, task. Booking is left out when
            // CanBookActivity is false, so the wizard may get from zero to three steps.
            var steps = new List<IViewModel>();
            if (CanBookActivity && _bookActivity != null)
            {
                steps.Add(_bookActivity);
            }
            if (_appointment != null)
            {
                steps.Add(_appointment);
            }
            if (_task != null)
            {
                steps.Add(_task);
            }

            foreach (var step in steps)
            {
                // Each step gets this mail before the wizard opens, so all pages work on the same
                // mail.
                step.MailItem = MailItem;
            }

            NavigateTo<IWizardNextStepsViewModel>(NavigationMode.Push, new Dictionary<string, object>
            {
                { "ViewModels", steps },
                { "NumberOfSteps", steps.Count }
            });
        }

        private IDictionary<string, object> Selection()
        {
            // The key is the literal text "MultipleMailItemSelected". The value is null until a
            // selection event has arrived since the last load.
            return new Dictionary<string, object> { { nameof(MultipleMailItemSelected), MultipleMailItemSelected } };
        }

        private void EntityCreated(CreatedEntityEventArgs args)
        {
            IsEntityCreated = true;
            // Each event overwrites the time, so the latest creation wins.
            EntityCreationDate = args.CreationTime;
        }

        private static bool IsSaved(IDictionary<string, bool> saved, string viewModelName)
        {
            // True only when the key exists and its value is true.
            return saved.TryGetValue(viewModelName, out var value) && value;
        }
    }
}

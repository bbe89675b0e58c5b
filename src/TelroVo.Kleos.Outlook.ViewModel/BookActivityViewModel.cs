/*
 * Loads what the booking needs once the page's data is requested: the owners, the activity types
 * (selecting the first when none is chosen), the caps of TargetCaseID and six option values,
 * skipping each step whose service is missing. Choosing a type rebuilds the billing-line view
 * models, and each input that CanSave reads (description, type, duration, a line's quantity via
 * ChangeSaveActivityEvent) raises the save command's CanExecuteChanged. Save builds a
 * TimesheetInfo, asks the timesheet service whether the caps would be exceeded and saves only if
 * not; a successful save publishes ActivityBookedEvent and calls Finish(true).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The booking of a timesheet activity on the case of the filed mails: its type, description,
    /// duration (for a time-based type), billing lines, owner and date, within the case's caps.
    /// </summary>
    public class BookActivityViewModel : ActivityViewModel, IBookActivityViewModel
    {
        /// <summary>
        /// Option keys read together in LoadOptions; their values arrive as strings and are parsed
        /// there.
        /// </summary>
        public const string DurationShortSliceKey = "KeyDurationShortSlice";
        public const string DurationLongSliceKey = "KeyDurationLongSlice";
        public const string DurationIntervalWindowKey = "KeyDurationIntervalWindow";
        public const string EnableClosingDateKey = "KeyEnableClosingDateActivity";
        public const string DefaultClosingDateKey = "KeyDefaultClosingDateActivity";
        public const string TimeFormatKey = "KeyTimeFormat";

        private readonly ITimesheetService _timesheetService;
        private readonly IActivityService _activityService;
        private readonly IOptionService _optionService;
        private readonly ICasesService _casesService;
        private string _description;
        /// <summary>
        /// Starts empty rather than null because CanSave calls BillingItem.All, which is true for
        /// an empty list.
        /// </summary>
        private List<BillingItemViewModel> _billingItem = new List<BillingItemViewModel>();
        private List<TsActivityTypeInfo> _tsActivityTypes = new List<TsActivityTypeInfo>();
        private TsActivityTypeInfo _selectedTsActivityType;
        private double _duration;
        private double _capOnFees;
        private double _capOnHours;
        /// <summary>
        /// Today unless the closing-date options supply a parseable date in LoadOptions.
        /// </summary>
        private DateTime _activityDate = DateTime.Today;
        private bool _isClosingDateEnabled;
        private int _durationShortSlice;
        private int _durationLongSlice;
        private int _durationIntervalWindow;
        private string _timeFormat;
        private bool _isCapExceeded;

        public BookActivityViewModel(IMessageBroker messageBroker, IStatePersister statePersister, INavigationService navigationService, ILocalizationService localizationService, ITimesheetService timesheetService, IActivityService activityService, IOptionService optionService, IEnviromentViewModel environment, ICasesService casesService)
            : base(messageBroker, statePersister, navigationService, localizationService, environment)
        {
            _timesheetService = timesheetService;
            _activityService = activityService;
            _optionService = optionService;
            _casesService = casesService;

            // Save runs through RunAsync and is offered only while CanSave holds.
            SaveActivityCommand = new DelegateCommand(() => RunAsync(Save), CanSave);
            // Turns on the line's own description; RemoveCommand below turns it off and clears the
            // text, so ToBillingItemInfo falls back to the type's description.
            ActiveDescriptionCommand = new DelegateCommand<BillingItemViewModel>(item =>
            {
                if (item != null)
                {
                    item.AddDescription = true;
                }
            });
            RemoveCommand = new DelegateCommand<BillingItemViewModel>(item =>
            {
                if (item != null)
                {
                    item.AddDescription = false;
                    item.DescriptionSave = string.Empty;
                }
            });
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (SetProperty(ref _description, value))
                {
                    SaveActivityCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public List<BillingItemViewModel> BillingItem
        {
            get { return _billingItem; }
            set { SetProperty(ref _billingItem, value); }
        }

        public List<TsActivityTypeInfo> TsActivityTypes
        {
            get { return _tsActivityTypes; }
            set { SetProperty(ref _tsActivityTypes, value); }
        }

        /// <summary>
        /// The type of the activity: its billing lines are offered, and a time-based type proposes
        /// its default duration.
        /// </summary>
        public TsActivityTypeInfo SelectedTsActivityType
        {
            get { return _selectedTsActivityType; }
            set
            {
                // Assigning the same type again does nothing, so quantities already typed into its
                // lines survive.
                if (!SetProperty(ref _selectedTsActivityType, value))
                {
                    return;
                }

                // One line per billing item of the type, numbered from 1 and prefilled with the
                // item's quantity written invariantly (1.5 gives "1.5"); each prefill publishes
                // ChangeSaveActivityEvent through the line.
                BillingItem = (value?.BillingItem ?? new List<BillingItemInfo>())
                    .Select((item, index) => new BillingItemViewModel(MessageBroker)
                    {
                        BillingItemType = item,
                        IdToShow = index + 1,
                        QuantityToSave = item.Quantity.ToString(CultureInfo.InvariantCulture)
                    })
                    .ToList();
                // IsTimeBased already reads the new type, and it is false for a null type, so
                // value is never dereferenced when null; a type that is not time-based keeps the
                // previous Duration, which Save replaces with 0.
                if (IsTimeBased)
                {
                    Duration = value.DefaultTime;
                }
                // IsTimeBased is derived from the selected type, so its change has to be raised by
                // hand.
                OnPropertyChanged(nameof(IsTimeBased));
                SaveActivityCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsTimeBased
        {
            get { return SelectedTsActivityType?.IsTimeBasedCategory ?? false; }
        }

        public double Duration
        {
            get { return _duration; }
            set
            {
                if (SetProperty(ref _duration, value))
                {
                    SaveActivityCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public double CapOnFees
        {
            get { return _capOnFees; }
            set { SetProperty(ref _capOnFees, value); }
        }

        public double CapOnHours
        {
            get { return _capOnHours; }
            set { SetProperty(ref _capOnHours, value); }
        }

        /// <summary>
        /// The day the activity is booked on; it can be chosen only when the firm allows a closing
        /// date.
        /// </summary>
        public DateTime ActivityDate
        {
            get { return _activityDate; }
            set { SetProperty(ref _activityDate, value); }
        }

        public bool IsClosingDateEnabled
        {
            get { return _isClosingDateEnabled; }
            set { SetProperty(ref _isClosingDateEnabled, value); }
        }

        /// <summary>
        /// The minutes of the short and long steps of the duration, and of the window the minutes
        /// are rounded to.
        /// </summary>
        public int DurationShortSlice
        {
            get { return _durationShortSlice; }
            set { SetProperty(ref _durationShortSlice, value); }
        }

        public int DurationLongSlice
        {
            get { return _durationLongSlice; }
            set { SetProperty(ref _durationLongSlice, value); }
        }

        public int DurationIntervalWindow
        {
            get { return _durationIntervalWindow; }
            set { SetProperty(ref _durationIntervalWindow, value); }
        }

        /// <summary>
        /// How durations are written: "Decimal" hours or hours and minutes.
        /// </summary>
        public string TimeFormat
        {
            get { return _timeFormat; }
            set { SetProperty(ref _timeFormat, value); }
        }

        /// <summary>
        /// Set when the activity would go beyond the case's caps, so it was not booked.
        /// </summary>
        public bool IsCapExceeded
        {
            get { return _isCapExceeded; }
            set { SetProperty(ref _isCapExceeded, value); }
        }

        public DelegateCommand SaveActivityCommand { get; }

        public DelegateCommand<BillingItemViewModel> ActiveDescriptionCommand { get; }

        public DelegateCommand<BillingItemViewModel> RemoveCommand { get; }

        public override async Task OnLoaded()
        {
            await base.OnLoaded();
            // Selecting several mails while this page is shown drops the booking and starts over
            // at the case search, replacing the current page and passing the mails along.
            Subscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(mails =>
            {
                MultipleMailItemSelected = mails;
                NavigateTo<ISearchCasesViewModel>(NavigationMode.Overwrite, new Dictionary<string, object> { { nameof(MultipleMailItemSelected), mails } });
            });
            // The event's Enabled value is not used; CanSave is simply asked again, and it checks
            // every line.
            Subscribe<ChangeSaveActivityEvent, ChangeCanSaveActivityEventArgs>(args => SaveActivityCommand.RaiseCanExecuteChanged());
        }

        /// <summary>
        /// The steps share one try, so an exception in one step skips all the later ones.
        /// </summary>
        public override async Task OnDataLoaded()
        {
            try
            {
                if (_activityService != null)
                {
                    SetOwners(await _activityService.GetActivityOwnersforBookActivityandFollowUp(CancellationToken));
                }

                if (_timesheetService != null)
                {
                    // A null answer from the service becomes an empty list.
                    TsActivityTypes = (await _timesheetService.GetTSActivityTypes(CancellationToken))?.ToList() ?? new List<TsActivityTypeInfo>();
                    // An already chosen type is kept; otherwise the first one is taken, or null
                    // when the list is empty.
                    if (SelectedTsActivityType == null)
                    {
                        SelectedTsActivityType = TsActivityTypes.FirstOrDefault();
                    }
                }

                // Caps are read only for a known case (ID above 0); when the case is not found
                // they keep their previous values, 0 at first.
                if (_casesService != null && TargetCaseID > 0)
                {
                    var caseInfo = await _casesService.GetCase(TargetCaseID, CancellationToken);
                    if (caseInfo != null)
                    {
                        CapOnFees = caseInfo.CapOnFees;
                        CapOnHours = caseInfo.CapOnHours;
                    }
                }

                if (_optionService != null)
                {
                    await LoadOptions();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                ReportError(exception);
            }
        }

        private async Task LoadOptions()
        {
            var keys = new List<string> { DurationShortSliceKey, DurationLongSliceKey, DurationIntervalWindowKey, EnableClosingDateKey, DefaultClosingDateKey, TimeFormatKey };
            // A null answer becomes an empty dictionary, so every option falls back to its default
            // below.
            var options = await _optionService.GetOptionsValueByKeys(keys, CancellationToken) ?? new Dictionary<string, string>();
            // Missing or non-integer values give 0 minutes.
            DurationShortSlice = IntOption(options, DurationShortSliceKey);
            DurationLongSlice = IntOption(options, DurationLongSliceKey);
            DurationIntervalWindow = IntOption(options, DurationIntervalWindowKey);
            // TimeFormat is null when the option is absent.
            TimeFormat = options.TryGetValue(TimeFormatKey, out var timeFormat) ? timeFormat : null;
            // Only the text "true", in any letter case, enables the closing date; values such as
            // "1" do not.
            IsClosingDateEnabled = options.TryGetValue(EnableClosingDateKey, out var enabled) && string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase);
            // The default date must be eight digits, day then month then four-digit year; any
            // other shape, or a disabled closing date, leaves ActivityDate unchanged.
            if (IsClosingDateEnabled
                && options.TryGetValue(DefaultClosingDateKey, out var closingDate)
                && DateTime.TryParseExact(closingDate, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                ActivityDate = date;
            }
        }

        /// <summary>
        /// A type that is not time-based can be saved with a Duration of 0; a time-based one needs
        /// a Duration above 0.
        /// </summary>
        private bool CanSave()
        {
            return !string.IsNullOrWhiteSpace(Description)
                && SelectedTsActivityType != null
                && (!IsTimeBased || Duration > 0)
                && BillingItem.All(x => x.IsValid);
        }

        private async Task Save()
        {
            // Without a timesheet service the command does nothing and the page stays open.
            if (_timesheetService == null)
            {
                return;
            }

            // Only the first of the document IDs is linked; the owner is the chosen OfficeMember,
            // or the current user when none is chosen.
            var activity = new TimesheetInfo
            {
                CaseID = TargetCaseID,
                DocumentId = DocumentIDs().FirstOrDefault(),
                ActivityTypeID = SelectedTsActivityType.ID,
                Description = Description,
                Duration = IsTimeBased ? Duration : 0,
                Date = ActivityDate,
                OfficeMemberID = OfficeMember?.ID ?? CurrentUserID,
                BillingItems = BillingItem.Select(x => x.ToBillingItemInfo()).ToList()
            };

            // The cap check runs before saving; when it reports an excess IsCapExceeded stays
            // true, nothing is saved and the page stays open.
            var saved = false;
            await RunBusy(async () =>
            {
                IsCapExceeded = await _timesheetService.IsCapExceeded(activity, CancellationToken);
                if (!IsCapExceeded)
                {
                    saved = await _timesheetService.SaveTimesheetActivity(activity, CancellationToken);
                }
            });

            // A save that returns false publishes nothing and leaves the page open.
            if (saved)
            {
                // CreationTime is the local clock at the end of the save.
                MessageBroker?.Publish<ActivityBookedEvent, ActivityBookedEventArgs>(new ActivityBookedEventArgs { CreationTime = DateTime.Now });
                Finish(true);
            }
        }

        /// <summary>
        /// A missing key or a value that is not an invariant integer gives 0.
        /// </summary>
        private static int IntOption(IDictionary<string, string> options, string key)
        {
            return options.TryGetValue(key, out var value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : 0;
        }
    }
}

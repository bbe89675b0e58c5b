/*
 * Collects the fields of a new appointment and sends them to the activity service. OnDataLoaded
 * sets a default time slot, loads the types, picks a default type depending on whether the mail is
 * new, then loads the owners. While the user edits, the change commands keep the end from falling
 * before the start. The save command joins the day and hour fields into a start and end, creates
 * the appointment, and on success publishes AppointmentCreatedEvent and finishes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel.Scenarios.Appointment
{
    /// <summary>
    /// The creation of an appointment on the case of the filed mails: its type (which proposes the
    /// subject and place), its time, and its owner.
    /// </summary>
    public class AppointmentViewModel : ActivityViewModel, IAppointmentViewModel
    {
        private readonly IActivityService _activityService;
        private ObservableCollection<AppointmentType> _appointmentTypes = new ObservableCollection<AppointmentType>();
        private AppointmentType _selectedAppointment;
        private string _subject;
        private string _location;
        private DateTime _startDate;
        private DateTime _endDate;
        private DateTime _selectedStartHour;
        private DateTime _selectedEndHour;
        private bool _isFullDay;

        public AppointmentViewModel(IMessageBroker messageBroker, ILocalizationService localizationService, INavigationService navigationService, IEnviromentViewModel environment, IActivityService activityService, IWindowService windowService = null)
            : base(messageBroker, null, navigationService, localizationService, environment, windowService)
        {
            _activityService = activityService;
            SaveAppointmentCommand = new DelegateCommand(() => RunAsync(Save));
            AppointmentTypeChangedCommand = new DelegateCommand(ApplyType);
            StartDateHourChangedCommand = new DelegateCommand(KeepEndAfterStart);
            // An end day before the start day moves to the day after the start, and the hours are
            // left unchanged.
            EndDateChangedCommand = new DelegateCommand(() =>
            {
                if (EndDate.Date < StartDate.Date)
                {
                    EndDate = StartDate.Date.AddDays(1);
                }
            });
        }

        public ObservableCollection<AppointmentType> AppointmentTypes
        {
            get { return _appointmentTypes; }
            set { SetProperty(ref _appointmentTypes, value); }
        }

        public AppointmentType SelectedAppointment
        {
            get { return _selectedAppointment; }
            set { SetProperty(ref _selectedAppointment, value); }
        }

        public string Subject
        {
            get { return _subject; }
            set { SetProperty(ref _subject, value); }
        }

        public string Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { SetProperty(ref _startDate, value); }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { SetProperty(ref _endDate, value); }
        }

        public DateTime SelectedStartHour
        {
            get { return _selectedStartHour; }
            set { SetProperty(ref _selectedStartHour, value); }
        }

        public DateTime SelectedEndHour
        {
            get { return _selectedEndHour; }
            set { SetProperty(ref _selectedEndHour, value); }
        }

        public bool IsFullDay
        {
            get { return _isFullDay; }
            set { SetProperty(ref _isFullDay, value); }
        }

        public DelegateCommand SaveAppointmentCommand { get; }

        /// <summary>
        /// Takes the subject and place of the type chosen.
        /// </summary>
        public DelegateCommand AppointmentTypeChangedCommand { get; }

        public DelegateCommand StartDateHourChangedCommand { get; }

        public DelegateCommand EndDateChangedCommand { get; }

        public override async System.Threading.Tasks.Task OnDataLoaded()
        {
            try
            {
                // Defaults are set only while StartDate is unset, so a reload or a value already
                // given keeps the slot.
                if (StartDate == default(DateTime))
                {
                    // Starts at the next whole hour. At 14:35 the start is today 15:00 and the end
                    // 16:00. At 23:10, Hour+1 is 24, so the slot starts at midnight and both
                    // StartDate and EndDate move to the next day.
                    var start = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
                    StartDate = start.Date;
                    EndDate = start.Date;
                    SelectedStartHour = start;
                    SelectedEndHour = start.AddHours(1);
                }

                if (_activityService == null)
                {
                    return;
                }

                var types = await _activityService.GetAppointmentTypes(CancellationToken);
                // A null reply leaves an empty collection rather than a null one.
                AppointmentTypes = new ObservableCollection<AppointmentType>(types?.Types ?? Enumerable.Empty<AppointmentType>());
                if (types != null && SelectedAppointment == null)
                {
                    // A new mail uses the new-mail default, and any other mail or no mail uses the
                    // import default. When no type has that ID the first type is taken, or none if
                    // the list is empty.
                    var defaultId = MailItem?.IsNewMail == true ? types.DefaultTypeId_NewEmail : types.DefaultTypeId_ImportEmail;
                    SelectedAppointment = AppointmentTypes.FirstOrDefault(x => x.ID == defaultId) ?? AppointmentTypes.FirstOrDefault();
                    // Called directly because setting the property here runs no command; this
                    // copies the default type's subject and place into the form.
                    ApplyType();
                }

                // Owners load after the types. A failure in either call lands in the catch below,
                // and a cancellation ends the load silently.
                SetOwners(await _activityService.GetActivityOwners(CancellationToken));
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                ReportError(exception);
            }
        }

        private void ApplyType()
        {
            if (SelectedAppointment != null)
            {
                Location = SelectedAppointment.Location;
                Subject = SelectedAppointment.Name;
            }
        }

        private void KeepEndAfterStart()
        {
            // The end day is first pulled up to the start day, and only then are the hours
            // compared on that same day.
            if (EndDate.Date < StartDate.Date)
            {
                EndDate = StartDate.Date;
            }
            if (EndDate.Date == StartDate.Date && SelectedEndHour.TimeOfDay < SelectedStartHour.TimeOfDay)
            {
                // An end hour earlier than the start hour becomes one hour after the start, while
                // equal hours are left alone.
                SelectedEndHour = SelectedStartHour.AddHours(1);
            }
        }

        private async System.Threading.Tasks.Task Save()
        {
            if (_activityService == null)
            {
                return;
            }

            // Only the day of StartDate and the time of SelectedStartHour are used: with an hour
            // of 09:30 the start is that day at 09:30. A full-day appointment drops the times. The
            // owner is OfficeMember's ID when one is chosen, else the current user, and TypeID is
            // 0 when no type is selected.
            var appointment = new AppointmentData
            {
                CaseID = TargetCaseID,
                DocumentIDs = DocumentIDs(),
                TypeID = SelectedAppointment?.ID ?? 0,
                Subject = Subject,
                Location = Location,
                StartDate = IsFullDay ? StartDate.Date : StartDate.Date + SelectedStartHour.TimeOfDay,
                EndDate = IsFullDay ? EndDate.Date : EndDate.Date + SelectedEndHour.TimeOfDay,
                IsFullDay = IsFullDay,
                OwnerID = OfficeMember?.ID ?? CurrentUserID
            };

            var created = false;
            // RunBusy switches the busy indicator off even when the call throws. The exception
            // then reaches RunAsync, so created stays false and nothing is published.
            await RunBusy(async () => created = await _activityService.CreateAppointment(appointment, CancellationToken));
            if (created)
            {
                MessageBroker?.Publish<AppointmentCreatedEvent, AppointmentCreatedEventArgs>(new AppointmentCreatedEventArgs { CreationTime = DateTime.Now });
                Finish(true);
            }
        }
    }
}

/*
 * Lets the user set up a task on the target case of the filed mails and sends it to the activity
 * service. OnLoaded fills the type, state and owner lists from the service and picks defaults only
 * where nothing is chosen yet. The two change commands keep the subject in step with the type and
 * replace a header or invalid owner with a default. Save packs the choices into a TaskData,
 * creates it through the service and, on success, publishes TaskCreatedEvent and finishes the
 * page. Choosing a valid owner also sets the base class's FilterFullName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel.Scenarios.Task
{
    /// <summary>
    /// The creation of a task on the case of the filed mails: its type (which proposes the
    /// subject), state, date, reminder and owner, a member or a group of the office.
    /// </summary>
    public class TaskViewModel : ActivityViewModel, ITaskViewModel
    {
        private readonly IActivityService _activityService;
        private ObservableCollection<TaskType> _taskTypes = new ObservableCollection<TaskType>();
        private TaskType _selectedTask;
        private ObservableCollection<TaskState> _statusList = new ObservableCollection<TaskState>();
        private TaskState _selectedStatus;
        private ObservableCollection<TaskOwner> _taskOwners = new ObservableCollection<TaskOwner>();
        private TaskOwner _selectedTaskOwner;
        private string _subject;
        private DateTime _date = DateTime.Today;
        private string _reminderDays;

        public TaskViewModel(IMessageBroker messageBroker, ILocalizationService localizationService, INavigationService navigationService, IEnviromentViewModel environment, IActivityService activityService, IWindowService windowService = null)
            : base(messageBroker, null, navigationService, localizationService, environment, windowService)
        {
            _activityService = activityService;
            // Save is handed to RunAsync rather than awaited inside the command.
            SaveTaskCommand = new DelegateCommand(() => RunAsync(Save));
            // Picking a header row in the owners list ends here and is turned into the current
            // user or the first valid owner.
            TaskOwnerChangedCommand = new DelegateCommand(() =>
            {
                if (SelectedTaskOwner == null || !SelectedTaskOwner.IsValid)
                {
                    SelectedTaskOwner = DefaultOwner();
                }
            });
            TaskTypeChangedCommand = new DelegateCommand(() =>
            {
                if (SelectedTask != null)
                {
                    Subject = SelectedTask.Name;
                }
            });
        }

        public ObservableCollection<TaskType> TaskTypes
        {
            get { return _taskTypes; }
            set { SetProperty(ref _taskTypes, value); }
        }

        public TaskType SelectedTask
        {
            get { return _selectedTask; }
            set { SetProperty(ref _selectedTask, value); }
        }

        public ObservableCollection<TaskState> StatusList
        {
            get { return _statusList; }
            set { SetProperty(ref _statusList, value); }
        }

        public TaskState SelectedStatus
        {
            get { return _selectedStatus; }
            set { SetProperty(ref _selectedStatus, value); }
        }

        /// <summary>
        /// The owners offered: a header, the office members, a header, the groups.
        /// </summary>
        public ObservableCollection<TaskOwner> TaskOwners
        {
            get { return _taskOwners; }
            set { SetProperty(ref _taskOwners, value); }
        }

        public TaskOwner SelectedTaskOwner
        {
            get { return _selectedTaskOwner; }
            set
            {
                // Only a real change to a valid owner updates the filter text; a header or null
                // selection leaves FilterFullName as it was.
                if (SetProperty(ref _selectedTaskOwner, value) && value != null && value.IsValid)
                {
                    SetFilterText(value.Name);
                }
            }
        }

        public string Subject
        {
            get { return _subject; }
            set { SetProperty(ref _subject, value); }
        }

        public DateTime Date
        {
            get { return _date; }
            set { SetProperty(ref _date, value); }
        }

        /// <summary>
        /// The days before the date on which the owner is reminded.
        /// </summary>
        public string ReminderDays
        {
            get { return _reminderDays; }
            set { SetProperty(ref _reminderDays, value); }
        }

        public DelegateCommand SaveTaskCommand { get; }

        /// <summary>
        /// Replaces a header or an unknown owner with a valid one.
        /// </summary>
        public DelegateCommand TaskOwnerChangedCommand { get; }

        /// <summary>
        /// Takes the subject of the type chosen.
        /// </summary>
        public DelegateCommand TaskTypeChangedCommand { get; }

        protected override string SelectedOwnerName
        {
            get { return SelectedTaskOwner?.Name; }
        }

        /// <summary>
        /// Loads the types, states and owners as soon as the page is shown.
        /// </summary>
        public override async System.Threading.Tasks.Task OnLoaded()
        {
            await base.OnLoaded();
            // Without the service the lists stay empty and no defaults are picked.
            if (_activityService == null)
            {
                return;
            }

            // A cancelled load stops quietly; any other failure goes to ReportError, keeping
            // whatever lists were set before it.
            try
            {
                var types = await _activityService.GetTaskTypes(CancellationToken);
                TaskTypes = new ObservableCollection<TaskType>(types?.Types ?? Enumerable.Empty<TaskType>());
                // A type already chosen is kept; otherwise the default for a new mail or for an
                // imported one is taken, falling back to the first type when that ID is not
                // listed, and the subject is reset to its name.
                if (types != null && SelectedTask == null)
                {
                    var defaultId = MailItem?.IsNewMail == true ? types.DefaultTaskType_NewEmail : types.DefaultTaskType_ImportEmail;
                    SelectedTask = TaskTypes.FirstOrDefault(x => x.ID == defaultId) ?? TaskTypes.FirstOrDefault();
                    Subject = SelectedTask?.Name;
                }

                StatusList = new ObservableCollection<TaskState>((await _activityService.GetTaskStates(CancellationToken)) ?? Enumerable.Empty<TaskState>());
                // The first state is the default when none is selected; with an empty list it
                // stays null and Save sends StateID 0.
                if (SelectedStatus == null)
                {
                    SelectedStatus = StatusList.FirstOrDefault();
                }

                var owners = await _activityService.GetActivityOwners(CancellationToken);
                SetOwners(owners);
                // TaskOwners must be rebuilt before DefaultOwner runs, since DefaultOwner searches
                // that list.
                TaskOwners = BuildOwners(owners);
                if (SelectedTaskOwner == null)
                {
                    SelectedTaskOwner = DefaultOwner();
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

        /// <summary>
        /// Clears the field directly instead of through the setter, so no filter text is set, yet
        /// still raises the change so bindings see the empty owner.
        /// </summary>
        protected override void ClearSelectedOwner()
        {
            if (_selectedTaskOwner != null)
            {
                _selectedTaskOwner = null;
                OnPropertyChanged(nameof(SelectedTaskOwner));
            }
        }

        /// <summary>
        /// A section gets its header row only when it has entries: two members and no groups give
        /// [Office members, member 1, member 2]. Header rows have neither Member nor Group, so
        /// IsValid is false for them.
        /// </summary>
        private ObservableCollection<TaskOwner> BuildOwners(ActivityOwnersInfos owners)
        {
            var list = new ObservableCollection<TaskOwner>();
            var members = owners?.OfficeMembers ?? new List<OfficeMemberInfo>();
            var groups = owners?.Groups ?? new List<GroupOwner>();
            if (members.Any())
            {
                list.Add(new TaskOwner(Localize("Task_OfficeMembers", "Office members")));
                foreach (var member in members)
                {
                    list.Add(new TaskOwner(member));
                }
            }
            if (groups.Any())
            {
                list.Add(new TaskOwner(Localize("Task_Groups", "Groups")));
                foreach (var group in groups)
                {
                    list.Add(new TaskOwner(group));
                }
            }
            return list;
        }

        /// <summary>
        /// The current user, else the first valid owner offered.
        /// </summary>
        private TaskOwner DefaultOwner()
        {
            var valid = TaskOwners.Where(x => x.IsValid).ToList();
            // Returns null when no entry is valid, as when both owner lists were empty.
            return valid.FirstOrDefault(x => x.Member != null && x.Member.ID == CurrentUserID) ?? valid.FirstOrDefault();
        }

        private void SetFilterText(string text)
        {
            // Skips assigning an unchanged text, so FilterFullName is set only on a real change.
            if (FilterFullName != text)
            {
                FilterFullName = text;
            }
        }

        private async System.Threading.Tasks.Task Save()
        {
            // No service means nothing is sent and the page stays open.
            if (_activityService == null)
            {
                return;
            }

            // A missing type or state becomes 0; ReminderDays parses as an invariant integer, so
            // "3" gives 3 while "" or "abc" give 0. The owner is a member's ID, or for a group a
            // null OwnerID with GroupID set, or the current user when nothing or only a header is
            // selected.
            var task = new TaskData
            {
                CaseID = TargetCaseID,
                DocumentIDs = DocumentIDs(),
                TypeID = SelectedTask?.ID ?? 0,
                StateID = SelectedStatus?.ID ?? 0,
                Subject = Subject,
                Date = Date,
                ReminderDays = int.TryParse(ReminderDays, NumberStyles.Integer, CultureInfo.InvariantCulture, out var days) ? days : 0,
                OwnerID = SelectedTaskOwner?.Member?.ID ?? (SelectedTaskOwner?.Group == null ? CurrentUserID : (int?)null),
                GroupID = SelectedTaskOwner?.Group?.ID
            };

            var created = false;
            await RunBusy(async () => created = await _activityService.CreateTask(task, CancellationToken));
            // The event is published and the page finished only when CreateTask returns true;
            // otherwise the page stays open with the user's entries.
            if (created)
            {
                MessageBroker?.Publish<TaskCreatedEvent, TaskCreatedEventArgs>(new TaskCreatedEventArgs { CreationTime = DateTime.Now });
                Finish(true);
            }
        }

        /// <summary>
        /// An entry of the owners' list: a header, an office member or a group.
        /// </summary>
        public class TaskOwner
        {
            public TaskOwner(string header)
            {
                Name = header;
            }

            /// <summary>
            /// A null member gives an entry with neither Member nor Group, which counts as a
            /// header.
            /// </summary>
            public TaskOwner(OfficeMemberInfo member)
            {
                Member = member;
                Name = member?.FullName;
            }

            public TaskOwner(GroupOwner group)
            {
                Group = group;
                Name = group?.Name;
            }

            public string Name { get; }

            public OfficeMemberInfo Member { get; }

            public GroupOwner Group { get; }

            public bool IsHeader
            {
                get { return Member == null && Group == null; }
            }

            /// <summary>
            /// Any member counts, but a group needs a positive ID and a non-empty name; headers are
            /// never valid.
            /// </summary>
            public bool IsValid
            {
                get { return Member != null || (Group != null && Group.ID > 0 && !string.IsNullOrEmpty(Group.Name)); }
            }
        }
    }
}

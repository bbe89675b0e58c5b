/*
 * Gathers a follow-up for the current mail's document and saves it through the follow-up service.
 * OnLoaded fills the action list and the owners. The save command builds the data from the chosen
 * action, note, owner and date, and on success it publishes FollowUpCreatedEvent and finishes the
 * page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel.Scenarios.Follow_up
{
    /// <summary>
    /// The follow-up of a filed mail: the action to take, by whom, when, with a note.
    /// </summary>
    public class FollowUpViewModel : ActivityViewModel, IFollowUpViewModel
    {
        private readonly IFollowUpService _followUpService;
        private readonly IActivityService _activityService;
        private string _note;
        private ObservableCollection<FollowUpAction> _actionList = new ObservableCollection<FollowUpAction>();
        private FollowUpAction _selectedAction;
        /// <summary>
        /// Defaults to tomorrow at midnight, and Save sends the value as it stands, time included.
        /// </summary>
        private DateTime _date = DateTime.Today.AddDays(1);

        public FollowUpViewModel(IMessageBroker messageBroker, ILocalizationService localizationService, INavigationService navigationService, IEnviromentViewModel environment, IFollowUpService followUpService, IActivityService activityService, IWindowService windowService = null)
            : base(messageBroker, null, navigationService, localizationService, environment, windowService)
        {
            _followUpService = followUpService;
            _activityService = activityService;
            SaveAppointmentCommand = new DelegateCommand(() => RunAsync(Save));
        }

        public string Note
        {
            get { return _note; }
            set { SetProperty(ref _note, value); }
        }

        public ObservableCollection<FollowUpAction> ActionList
        {
            get { return _actionList; }
            set { SetProperty(ref _actionList, value); }
        }

        public FollowUpAction SelectedAction
        {
            get { return _selectedAction; }
            set { SetProperty(ref _selectedAction, value); }
        }

        /// <summary>
        /// The day the action is due.
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
            set { SetProperty(ref _date, value); }
        }

        /// <summary>
        /// Saves the follow-up.
        /// </summary>
        public DelegateCommand SaveAppointmentCommand { get; }

        /// <summary>
        /// Loads the actions and owners as soon as the page is shown.
        /// </summary>
        public override async System.Threading.Tasks.Task OnLoaded()
        {
            await base.OnLoaded();
            try
            {
                if (_followUpService != null)
                {
                    // A null reply gives an empty list. The first action becomes the default only
                    // when none was already selected.
                    ActionList = new ObservableCollection<FollowUpAction>((await _followUpService.GetActions(CancellationToken)) ?? Enumerable.Empty<FollowUpAction>());
                    if (SelectedAction == null)
                    {
                        SelectedAction = ActionList.FirstOrDefault();
                    }
                }

                if (_activityService != null)
                {
                    // Owners come from a separate call, made after the actions and skipped when no
                    // activity service is given.
                    SetOwners(await _activityService.GetActivityOwnersforBookActivityandFollowUp(CancellationToken));
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // A cancellation is ignored quietly. Any other failure is published as an error,
                // and the lists keep whatever had loaded so far.
                ReportError(exception);
            }
        }

        private async System.Threading.Tasks.Task Save()
        {
            // Without a mail there is no document to attach the follow-up to, so saving does
            // nothing.
            if (_followUpService == null || MailItem == null)
            {
                return;
            }

            // ActionID falls back to 0 when no action is chosen, and the owner falls back to the
            // current user when no office member is chosen.
            var followUp = new FollowUpData
            {
                DocumentId = MailItem.DocumentId,
                ActionID = SelectedAction?.ID ?? 0,
                Note = Note,
                OwnerID = OfficeMember?.ID ?? CurrentUserID,
                Date = Date
            };

            var saved = false;
            // saved stays false when the call throws, because RunBusy only restores the busy
            // indicator and lets the exception reach RunAsync, which reports it.
            await RunBusy(async () => saved = await _followUpService.SetFollowData(followUp, CancellationToken));
            if (saved)
            {
                MessageBroker?.Publish<FollowUpCreatedEvent, FollowUpCreatedEventArgs>(new FollowUpCreatedEventArgs { CreationTime = DateTime.Now });
                Finish(true);
            }
        }
    }
}

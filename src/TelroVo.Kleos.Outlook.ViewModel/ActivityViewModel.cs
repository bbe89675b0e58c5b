using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// What the pages that create an entity for the filed mails share (an activity, an appointment,
    /// a task, a follow-up): the mails, the case, the owner chosen in a filtered drop-down, and the
    /// way the page ends: through Action when it is a step of another page, else back.
    /// </summary>
    public class ActivityViewModel : PageViewModelBase
    {
        private MailItemInfo[] _multipleMailItemSelected;
        private int _caseID;
        private ObservableCollection<OfficeMemberInfo> _officeMembersList = new ObservableCollection<OfficeMemberInfo>();
        private OfficeMemberInfo _officeMember;
        private string _filterFullName;
        private bool _dropDownOpenOnEdit;

        public ActivityViewModel(IMessageBroker messageBroker, IStatePersister statePersister, INavigationService navigationService, ILocalizationService localizationService, IEnviromentViewModel environment, IWindowService windowService = null)
            : base(messageBroker, navigationService, localizationService, environment, windowService)
        {
            DiscardCommand = new DelegateCommand(() => Finish(false));
        }

        public MailItemInfo[] MultipleMailItemSelected
        {
            get { return _multipleMailItemSelected; }
            set
            {
                if (SetProperty(ref _multipleMailItemSelected, value))
                {
                    OnPropertyChanged(nameof(AreMultipleMailsSelected));
                }
            }
        }

        public bool AreMultipleMailsSelected
        {
            get { return MultipleMailItemSelected != null && MultipleMailItemSelected.Length >= 1; }
        }

        public int CaseID
        {
            get { return _caseID; }
            set { SetProperty(ref _caseID, value); }
        }

        public ObservableCollection<OfficeMemberInfo> OfficeMembersList
        {
            get { return _officeMembersList; }
            set { SetProperty(ref _officeMembersList, value); }
        }

        /// <summary>
        /// The owner chosen; its name becomes the text of the filter.
        /// </summary>
        public OfficeMemberInfo OfficeMember
        {
            get { return _officeMember; }
            set
            {
                if (SetProperty(ref _officeMember, value))
                {
                    _filterFullName = value?.FullName;
                    OnPropertyChanged(nameof(FilterFullName));
                }
            }
        }

        /// <summary>
        /// The text typed in the owner's drop-down: when it is not the chosen owner's name, the
        /// owner is cleared and the drop-down opens on what was typed.
        /// </summary>
        public string FilterFullName
        {
            get { return _filterFullName; }
            set
            {
                _filterFullName = value;
                OnPropertyChanged();
                if (value == SelectedOwnerName)
                {
                    DropDownOpenOnEdit = false;
                }
                else
                {
                    ClearSelectedOwner();
                    DropDownOpenOnEdit = !string.IsNullOrEmpty(value);
                }
            }
        }

        public bool DropDownOpenOnEdit
        {
            get { return _dropDownOpenOnEdit; }
            set { SetProperty(ref _dropDownOpenOnEdit, value); }
        }

        public DelegateCommand DiscardCommand { get; }

        /// <summary>
        /// The office member signed in, owner of what is created when none is chosen.
        /// </summary>
        protected int CurrentUserID { get; private set; }

        /// <summary>
        /// The name of the owner chosen.
        /// </summary>
        protected virtual string SelectedOwnerName
        {
            get { return OfficeMember?.FullName; }
        }

        /// <summary>
        /// The case the entity goes to: the one given, else the mail's.
        /// </summary>
        protected int TargetCaseID
        {
            get { return CaseID > 0 ? CaseID : MailItem?.CaseID ?? 0; }
        }

        /// <summary>
        /// A page moved on when another mail is selected: the start page chooses again.
        /// </summary>
        public override Task OnLoaded()
        {
            UnsubscribeAll();
            Subscribe<MailItemChangedEvent, MailItemInfo>(mail =>
                NavigateTo<IChoiceScenarioViewModel>(NavigationMode.Overwrite, new Dictionary<string, object> { { nameof(MailItem), mail } }));
            return base.OnLoaded();
        }

        protected virtual void ClearSelectedOwner()
        {
            if (_officeMember != null)
            {
                _officeMember = null;
                OnPropertyChanged(nameof(OfficeMember));
            }
        }

        /// <summary>
        /// Shows the owners and chooses the current user among them.
        /// </summary>
        protected void SetOwners(ActivityOwnersInfos owners)
        {
            var members = owners?.OfficeMembers ?? new List<OfficeMemberInfo>();
            CurrentUserID = owners?.CurrentUser ?? 0;
            OfficeMembersList = new ObservableCollection<OfficeMemberInfo>(members);
            if (OfficeMember == null)
            {
                OfficeMember = members.FirstOrDefault(x => x.ID == CurrentUserID);
            }
        }

        /// <summary>
        /// The documents of the mails the entity is for.
        /// </summary>
        protected List<int> DocumentIDs()
        {
            var mails = AreMultipleMailsSelected ? MultipleMailItemSelected : new[] { MailItem };
            return mails.Where(x => x != null && x.DocumentId > 0).Select(x => x.DocumentId).Distinct().ToList();
        }

        /// <summary>
        /// Ends the page: a page shown as a step reports to its host, another one goes back.
        /// </summary>
        protected void Finish(bool saved)
        {
            if (Action != null)
            {
                Action(saved);
            }
            else
            {
                GoBack();
            }
        }
    }
}

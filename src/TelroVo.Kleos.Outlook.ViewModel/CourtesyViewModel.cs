/*
 * Shows a localized reason why the current selection cannot be worked on, and passes a selection
 * of several mails on to the case search. Setting Status also raises a change for
 * LocalizedCourtesyStatus, so text bound to it follows the new status. The mails arrive in one of
 * two ways: through MultipleMailItemSelectedEvent, subscribed in OnLoaded, or as a
 * MultipleMailItemSelected already set when OnDataLoaded runs. Both paths end in SearchCases,
 * which replaces this page with the case search and hands it the array.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The page shown when the selection cannot be worked on, telling why; a selection of several
    /// mails leads on to their filing.
    /// </summary>
    public class CourtesyViewModel : PageViewModelBase, ICourtesyViewModel
    {
        /// <summary>
        /// The starting value has no case of its own in LocalizedCourtesyStatus, so until a status
        /// is set the page shows the generic "SelectValidItem" text.
        /// </summary>
        private CourtesyStatus _status = CourtesyStatus.WaitingForInformation;
        private MailItemInfo[] _multipleMailItemSelected;

        public CourtesyViewModel(IMessageBroker messageBroker, IStatePersister statePersister, INavigationService navigationService, ILocalizationService localizationService, IFolderService folderService, IEnviromentViewModel environment, IWindowService windowService = null)
            : base(messageBroker, navigationService, localizationService, environment, windowService)
        {
        }

        public CourtesyStatus Status
        {
            get { return _status; }
            set
            {
                // The localized text is derived from the status, so its change is raised only when
                // SetProperty reports that the status itself was stored.
                if (SetProperty(ref _status, value))
                {
                    OnPropertyChanged(nameof(LocalizedCourtesyStatus));
                }
            }
        }

        public string LocalizedCourtesyStatus
        {
            get
            {
                // Any status without its own case, WaitingForInformation included, falls to the
                // default text.
                switch (Status)
                {
                    case CourtesyStatus.DRAFT_MAIL:
                        return Localize("KeyOutlookAddinMultipleDraftNotAllowed");
                    case CourtesyStatus.CaseCompleted:
                        return Localize("KeyOutlookAddinCaseCompleted");
                    case CourtesyStatus.Verification:
                        return Localize("KeyOutlookAddinVerification");
                    default:
                        return Localize("SelectValidItem");
                }
            }
        }

        public MailItemInfo[] MultipleMailItemSelected
        {
            get { return _multipleMailItemSelected; }
            set { SetProperty(ref _multipleMailItemSelected, value); }
        }

        public override Task OnLoaded()
        {
            // Clearing the subscriptions first means a second load of the page does not leave an
            // earlier handler alongside the new one.
            UnsubscribeAll();
            // The array is stored before the navigation so SearchCases passes on these mails.
            Subscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(mails =>
            {
                MultipleMailItemSelected = mails;
                SearchCases();
            });
            return base.OnLoaded();
        }

        /// <summary>
        /// Shown for several mails, the page leads them on to the case search.
        /// </summary>
        public override Task OnDataLoaded()
        {
            // Without a selection there is nothing to pass on, and the page stays shown with its
            // status.
            if (MultipleMailItemSelected != null)
            {
                SearchCases();
            }
            return base.OnDataLoaded();
        }

        private void SearchCases()
        {
            // The array travels under the key "MultipleMailItemSelected", the same key
            // FiledViewModel uses for it.
            NavigateTo<ISearchCasesViewModel>(NavigationMode.Overwrite, new Dictionary<string, object> { { nameof(MultipleMailItemSelected), MultipleMailItemSelected } });
        }
    }
}

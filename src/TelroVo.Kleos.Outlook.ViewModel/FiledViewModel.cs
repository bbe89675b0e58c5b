/*
 * Files the current mail, or the mails selected together, into a case folder. OnDataLoaded detects
 * candidate cases from the mail's subject, addresses, thread and identity. A mail already saved
 * goes straight to the menu unless FileAgain was set; with no candidate the page goes to the case
 * search; otherwise the first candidate is shown. ShowCase builds the one CaseViewModel in Boxes:
 * its first row is the mail, and when attachments are filed separately, one more row follows per
 * attachment. Save reads that box back, stores each mail and each chosen attachment, then replaces
 * the page with the menu. Folder and case choices made on other pages come back through
 * resultBroker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The filing of a received or sent mail: the case is detected from the mail (or chosen), the
    /// mail, and when asked each attachment separately, go into a folder of it; several mails
    /// selected together are filed at once.
    /// </summary>
    public class FiledViewModel : PageViewModelBase, IFiledViewModel
    {
        /// <summary>
        /// The setting is read as a bool in OnDataLoaded; a missing setting, or a value that is not
        /// a bool, counts as false.
        /// </summary>
        public const string SaveAttachmentsSeparatelyKey = "SaveAttachmentsSeparately";
        /// <summary>
        /// This extension names the mail's own row: a subject of "Offer" gives "Offer.msg".
        /// </summary>
        private const string MailExtension = ".msg";

        private readonly ICasesService _casesService;
        private readonly IMailService _mailService;
        private readonly ISettingsService _settingsService;
        private string _description;
        private bool _fileAgain;
        private bool _importAsDetached;
        private CaseInfo _selectedCase;
        private DateTime _activityDateBooked;
        private string _activityDescriptionBooked;
        private bool _hasAttachments;
        private ObservableCollection<BoxViewModel> _boxes = new ObservableCollection<BoxViewModel>();
        private Visibility _descriptionBoxVisibility = Visibility.Visible;
        private MailItemInfo[] _multipleMailItemSelected;

        /// <summary>
        /// There are two brokers. messageBroker goes to the base class, while resultBroker carries
        /// the answers of the folder and case pages subscribed below.
        /// </summary>
        public FiledViewModel(IEnviromentViewModel environment, IMessageBroker messageBroker, ICasesService casesService, IFolderService folderService, IMailService mailService, IStatePersister statePersister, INavigationService navigationService, ILocalizationService localizationService, ISettingsService settingsService, IMessageBroker resultBroker)
            : base(messageBroker, navigationService, localizationService, environment)
        {
            _casesService = casesService;
            _mailService = mailService;
            _settingsService = settingsService;

            // Save is async, so the parameterless command starts it through RunAsync.
            SaveMailCommand = new DelegateCommand(() => RunAsync(Save));
            OpenFoldersScenarionCommand = new DelegateCommand<FolderViewModel>(OpenFolders);
            // The case search is pushed rather than overwritten, and it receives the selection
            // under the same key CourtesyViewModel uses.
            OpenCasesScenarionCommand = new DelegateCommand(() => NavigateTo<ISearchCasesViewModel>(NavigationMode.Push, new Dictionary<string, object>
            {
                { nameof(MultipleMailItemSelected), MultipleMailItemSelected }
            }));
            AddDescriptionToAttachmentCommand = new DelegateCommand(() =>
            {
                // Rows covers every row of the box, the mail's own row included, so each selected
                // row gets a description.
                foreach (var row in Rows().Where(x => x.IsSelected))
                {
                    row.ThereIsDescription = true;
                }
            });

            // The folder and case pages answer after this page has been left for them, so it
            // hears of their choice for as long as it lives.
            SubscribeForLifetime<SelectedFolderEvent, FolderViewModel>(resultBroker, folder => ChangeFolderHelper.SetFolderViewModel(folder, Boxes, ImportAsDetached));
            // Choosing a case rebuilds Boxes through ShowCase, and ShowCase also sets
            // SelectedCase.
            SubscribeForLifetime<SelectedCaseEvent, CaseInfo>(resultBroker, caseInfo => RunAsync(() => ShowCase(caseInfo)));
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public bool FileAgain
        {
            get { return _fileAgain; }
            set { SetProperty(ref _fileAgain, value); }
        }

        /// <summary>
        /// Whether the attachments are filed as documents of their own.
        /// </summary>
        public bool ImportAsDetached
        {
            get { return _importAsDetached; }
            set { SetProperty(ref _importAsDetached, value); }
        }

        public CaseInfo SelectedCase
        {
            get { return _selectedCase; }
            set
            {
                if (SetProperty(ref _selectedCase, value))
                {
                    // ChangeCase is derived from SelectedCase, so its change is raised with it.
                    OnPropertyChanged(nameof(ChangeCase));
                }
            }
        }

        /// <summary>
        /// Whether a case is chosen, which can be changed.
        /// </summary>
        public bool ChangeCase
        {
            get { return SelectedCase != null; }
        }

        public DateTime ActivityDateBooked
        {
            get { return _activityDateBooked; }
            set { SetProperty(ref _activityDateBooked, value); }
        }

        public string ActivityDescriptionBooked
        {
            get { return _activityDescriptionBooked; }
            set { SetProperty(ref _activityDescriptionBooked, value); }
        }

        public bool HasAttachments
        {
            get { return _hasAttachments; }
            set { SetProperty(ref _hasAttachments, value); }
        }

        /// <summary>
        /// The box of the case the mail goes into: its first row is the mail, the next ones its
        /// attachments when they are filed separately.
        /// </summary>
        public ObservableCollection<BoxViewModel> Boxes
        {
            get { return _boxes; }
            set { SetProperty(ref _boxes, value); }
        }

        public Visibility DescriptionBoxVisibility
        {
            get { return _descriptionBoxVisibility; }
            set { SetProperty(ref _descriptionBoxVisibility, value); }
        }

        public MailItemInfo[] MultipleMailItemSelected
        {
            get { return _multipleMailItemSelected; }
            set { SetProperty(ref _multipleMailItemSelected, value); }
        }

        public DelegateCommand SaveMailCommand { get; }

        /// <summary>
        /// Asks the folder search for another folder for the row.
        /// </summary>
        public DelegateCommand<FolderViewModel> OpenFoldersScenarionCommand { get; }

        public DelegateCommand OpenCasesScenarionCommand { get; }

        public DelegateCommand AddDescriptionToAttachmentCommand { get; }

        public override async Task OnDataLoaded()
        {
            // FileAgain is read and then cleared, so the request applies to this load only; a
            // later load stops at an already saved mail again.
            var fileAgain = FileAgain;
            FileAgain = false;
            // A null MailItem or a null Attachments list gives false here, not an exception.
            HasAttachments = MailItem?.Attachments?.Any() == true;
            ImportAsDetached = _settingsService?.GetSettings(SaveAttachmentsSeparatelyKey) is bool detached && detached;
            // When attachments are filed separately, each row carries its own description, and
            // Save takes the mail's from its row. The shared box is therefore hidden.
            DescriptionBoxVisibility = ImportAsDetached ? Visibility.Collapsed : Visibility.Visible;
            // Without a mail and without a chosen case, or without the cases service, the page
            // stays as it is.
            if ((MailItem == null && SelectedCase == null) || _casesService == null)
            {
                return;
            }

            try
            {
                // Once ShowCase has set SelectedCase, a later load shows that case again instead
                // of running detection. Reaching detection therefore means MailItem is not null.
                if (SelectedCase != null)
                {
                    await ShowCase(SelectedCase);
                    return;
                }

                // Both IDs are reset before detection and set again below only when the mail is
                // found already saved.
                MailItem.DocumentId = 0;
                MailItem.CaseID = 0;
                List<CaseInfo> detected = null;
                // A null answer becomes an empty list, so Count and FirstOrDefault below need no
                // null check.
                await RunBusy(async () => detected = ((await _casesService.GetCaseDetection(DetectionParameters(), CancellationToken)) ?? Enumerable.Empty<CaseInfo>()).ToList());

                // A case that already holds the mail wins over the order of the list.
                var saved = detected.FirstOrDefault(x => x.IsMailAlreadySaved);
                // With fileAgain set, an already saved mail goes on to be shown and filed again.
                if (saved != null && !fileAgain)
                {
                    MailItem.DocumentId = saved.DocumentIdMailSaved;
                    MailItem.CaseID = saved.ID;
                    MailItem.AdditionalInfo.CaseDTO = saved;
                    // The mail records where it was saved before the menu replaces this page.
                    NavigateTo<IMenuViewModel>(NavigationMode.Overwrite, new Dictionary<string, object> { { "EnableFollowUpButton", true } });
                    return;
                }

                if (detected.Count == 0)
                {
                    // Without a candidate, the user picks the case on the search page, and the
                    // choice comes back through SelectedCaseEvent.
                    NavigateTo<ISearchCasesViewModel>(NavigationMode.Push, new Dictionary<string, object> { { nameof(MultipleMailItemSelected), MultipleMailItemSelected } });
                    return;
                }

                // The first candidate is taken. For example, three detected cases with none saved
                // show detected[0].
                await ShowCase(detected[0]);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Cancellations end the load silently; any other failure is reported.
                ReportError(exception);
            }
        }

        private CaseDetectionParameterInfo DetectionParameters()
        {
            var mail = MailItem;
            // Recipients joins the TO addresses and then the CC addresses with ";", skipping empty
            // ones. For example, TO a@x with CC "" and b@y gives "a@x;b@y". The thread falls back
            // to the wrapped mail.
            return new CaseDetectionParameterInfo
            {
                SubjectEMail = mail.Subject,
                Senders = mail.From?.Email,
                Recipients = string.Join(";", (mail.TO ?? new List<RecipientInfo>()).Concat(mail.CC ?? new List<RecipientInfo>()).Select(x => x.Email).Where(x => !string.IsNullOrEmpty(x))),
                FolderTipology = (int)mail.BoxType,
                ThreadID = mail.ThreadID ?? mail.MailItemWrappedInfo?.GetThreadId(),
                EmailUniqueID = mail.GetUniqueID(),
                ReceivedTime = mail.MailDate
            };
        }

        /// <summary>
        /// Shows the box of the case, filing into the case's folder for the mail's kind.
        /// </summary>
        private async Task ShowCase(CaseInfo caseInfo)
        {
            // A null case leaves the page unchanged.
            if (caseInfo == null)
            {
                return;
            }

            // SelectedCase changes even when no folder is found below; in that case Boxes keeps
            // its previous content.
            SelectedCase = caseInfo;
            // With only a multi-mail selection, the first mail supplies the box type and the
            // subject.
            var mail = MailItem ?? MultipleMailItemSelected?.FirstOrDefault();
            FolderInfo folder = null;
            if (_casesService != null && mail != null)
            {
                // The case is asked for its folder suited to the mail's box type, and the first
                // answer is taken.
                folder = (await _casesService.GetFolderForCase(caseInfo.ID, (int)mail.BoxType, CancellationToken))?.FirstOrDefault();
            }
            // When no suited folder comes back, the case's first own folder is used.
            folder = folder ?? caseInfo.Folders?.FirstOrDefault();
            if (folder == null)
            {
                return;
            }

            var box = new CaseViewModel(null, caseInfo, folder, ImportAsDetached, LocalizationService, MessageBroker);
            // The cast relies on the new box holding a FolderViewModel as its first child, the row
            // that stands for the mail itself.
            var mainRow = (FolderViewModel)box.Children[0];
            // With no mail at all, the null subject concatenates as empty and the name becomes
            // just ".msg".
            mainRow.AttachmentDto = new AttachmentsInfo { Name = mail?.Subject + MailExtension, FolderID = folder.ID, CaseID = caseInfo.ID };
            mainRow.IsSelected = true;
            if (ImportAsDetached)
            {
                // Only MailItem's attachments are listed; the mails selected together add no
                // attachment rows. Each attachment is stamped with the case and folder and starts
                // selected.
                foreach (var attachment in MailItem?.Attachments ?? new List<AttachmentsInfo>())
                {
                    attachment.CaseID = caseInfo.ID;
                    attachment.FolderID = folder.ID;
                    box.Children.Add(new FolderViewModel(folder, box, false, LocalizationService) { AttachmentDto = attachment, IsSelected = true });
                }
            }
            // Boxes is cleared before the add, so after ShowCase it holds exactly one box.
            Boxes.Clear();
            Boxes.Add(box);
        }

        private IEnumerable<FolderViewModel> Rows()
        {
            return Boxes.OfType<CaseViewModel>().SelectMany(x => x.Children.OfType<FolderViewModel>());
        }

        private void OpenFolders(FolderViewModel row)
        {
            var box = Boxes.OfType<CaseViewModel>().FirstOrDefault();
            if (row != null)
            {
                // The row is marked so that the folder chosen on the search can be applied to it.
                // A null row still opens the search, with no row marked.
                row.ChangeRequired = true;
            }
            // IsFilterFolder false asks for the plain folder choice, which comes back as
            // SelectedFolderEvent rather than SelectedFilterFolderEvent.
            NavigateTo<ISearchFoldersViewModel>(NavigationMode.Push, new Dictionary<string, object>
            {
                { "CaseVM", box },
                { "IsFilterFolder", false }
            });
        }

        /// <summary>
        /// Files the mail (or each of the mails selected together) into the case and folder of the
        /// box; filed separately, the mail takes its row's description, and each attachment chosen becomes a
        /// document with its own.
        /// </summary>
        private async Task Save()
        {
            var box = Boxes.OfType<CaseViewModel>().FirstOrDefault();
            // Without the mail service or a shown box, saving does nothing and the page stays.
            if (_mailService == null || box == null)
            {
                return;
            }

            var mainRow = box.Children.OfType<FolderViewModel>().FirstOrDefault();
            // The mail's row may have been moved to another folder, and it wins over the box. For
            // example, the row in folder 12 and the box in folder 7 file into 12.
            var folderId = mainRow?.ID ?? box.FolderID;
            var folder = mainRow?.Dto ?? box.FolderDTO;
            // With attachments filed separately, the mail takes its row's description; otherwise
            // it takes the shared box's.
            var description = ImportAsDetached ? mainRow?.Description : Description;

            await RunBusy(async () =>
            {
                // Every mail selected together gets the same case, folder and description and is
                // stored in turn. Their attachments are not stored as separate documents.
                if (MultipleMailItemSelected != null && MultipleMailItemSelected.Length > 0)
                {
                    foreach (var mail in MultipleMailItemSelected)
                    {
                        Prepare(mail, box, folderId, folder, description);
                        mail.DocumentId = await _mailService.StoreMailMessage(mail, CancellationToken);
                    }
                    return;
                }

                // This single-mail path needs MailItem to be set, because both Prepare and the
                // store dereference it.
                Prepare(MailItem, box, folderId, folder, description);
                MailItem.DocumentId = await _mailService.StoreMailMessage(MailItem, CancellationToken);
                if (ImportAsDetached)
                {
                    // Skip(1) passes over the mail's own row, and only selected rows that carry an
                    // attachment are stored.
                    foreach (var row in box.Children.OfType<FolderViewModel>().Skip(1).Where(x => x.IsSelected && x.AttachmentDto != null))
                    {
                        var document = row.AttachmentDto;
                        document.Description = row.Description;
                        document.CaseID = box.ID;
                        // Each attachment files into its own row's folder, which may differ from
                        // the mail's.
                        document.FolderID = row.ID;
                        // The attachment is written to disk through the wrapped mail; without that
                        // wrapper, or when it yields null, the existing Path is kept.
                        document.Path = MailItem.MailItemWrappedInfo?.SaveAttachmentOnDisk(document) ?? document.Path;
                        await _mailService.StoreDocument(document, CancellationToken);
                    }
                }
            });

            // The menu gets the first of the mails selected together, or the single mail. Its next
            // steps open on their own when the mail asks for them or when the setting stored under
            // NewMailViewModel.ShowAdditionalStepsKey holds true.
            NavigateTo<IMenuViewModel>(NavigationMode.Overwrite, new Dictionary<string, object>
            {
                { nameof(MailItem), MultipleMailItemSelected?.FirstOrDefault() ?? MailItem },
                { "EnableFollowUpButton", true },
                { "IsAutomaticallyNextStep", MailItem?.AdditionalInfo?.ShowAdditionalSteps == true || _settingsService?.GetSettings(NewMailViewModel.ShowAdditionalStepsKey) is bool show && show },
                { nameof(MultipleMailItemSelected), MultipleMailItemSelected }
            });
        }

        /// <summary>
        /// Stamps a mail with the description, case and folder it is filed under. The mail's
        /// AdditionalInfo must not be null, because it receives the case and folder DTOs.
        /// </summary>
        private static void Prepare(MailItemInfo mail, CaseViewModel box, int folderId, FolderInfo folder, string description)
        {
            mail.Description = description;
            mail.CaseID = box.ID;
            mail.FolderID = folderId;
            mail.AdditionalInfo.CaseDTO = box.CaseDTO;
            mail.AdditionalInfo.FolderDTO = folder;
        }
    }
}

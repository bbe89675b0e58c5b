/*
 * Backs the page where a new mail is written for a case. On data load it restores what a draft
 * kept in the mail's user properties and reads the additional-steps setting. It then shows the box
 * for the case and folder and loads recipients and documents. Commands push choosers for a case,
 * folder or template and set an awaiting flag, and lifetime handlers accept a chooser's answer
 * only while that flag is set. Documents are grouped into kinds that filter the list; a download
 * writes to a temp file and attaches it to the mail. Filing first writes case, folder and
 * description onto the mail, then stores it as a draft or sends it and stores it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Model;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// A new mail being written for a case: its recipients taken from the parties of the case, the
    /// case's documents attached to it, a text written from a template, and where it is filed when
    /// it is sent or kept as a draft.
    /// </summary>
    public class NewMailViewModel : PageViewModelBase, INewMailViewModel
    {
        public const string ShowAdditionalStepsKey = "ShowAdditionalSteps";
        public const string DescriptionProperty = "Description";
        public const string RecipientMailProperty = "RecipientMail";
        /// <summary>
        /// The recipient list shows at most this many parties.
        /// </summary>
        public const int MaxRecipients = 50;

        private readonly ICasesService _casesService;
        private readonly IRecipientsService _recipientsService;
        private readonly IAttachmentsService _attachmentsService;
        private readonly IMailService _mailService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Debounce timers for the two searches; OnUnloaded stops both.
        /// </summary>
        private DispatcherTimer _recipientsTimer;
        private DispatcherTimer _attachmentsTimer;
        /// <summary>
        /// Set when this page opens a chooser and cleared on its accepted answer, so choices made
        /// for other pages are ignored.
        /// </summary>
        private bool _awaitingCase;
        private bool _awaitingFolder;
        private bool _awaitingTemplate;
        /// <summary>
        /// The full list from the last load. Attachments is the part of it whose kind is selected.
        /// </summary>
        private AttachmentViewModel[] _allAttachments = new AttachmentViewModel[0];
        private CaseInfo _selectedCase;
        private FolderInfo _selectedFolder;
        private FolderInfo _folderFilter;
        private string _description;
        private bool _showAdditionalSteps;
        private bool _importAsDetached;
        /// <summary>
        /// A template is taken by default.
        /// </summary>
        private bool _watchSelectedTemplate = true;
        private IEnumerable<AttachmentViewModel> _attachments = new AttachmentViewModel[0];
        private AttachmentsInfo _selectedAttachment;
        private ObservableCollection<WrapperRecipientInfo> _recipients = new ObservableCollection<WrapperRecipientInfo>();
        /// <summary>
        /// The unsearched list, rebuilt only when recipients load with an empty search key.
        /// </summary>
        private ObservableCollection<WrapperRecipientInfo> _originalRecipients = new ObservableCollection<WrapperRecipientInfo>();
        private IEnumerable<RecipientInfo> _allRecipients = new RecipientInfo[0];
        private List<WrapperRecipientInfo> _allFlatRecipients = new List<WrapperRecipientInfo>();
        private WrapperRecipientInfo _selectedRecipient;
        private TemplateInfo _selectedTemplate;
        private IEnumerable<FilterItem> _filterAttachmentTypes = new FilterItem[0];
        private ObservableCollection<BoxViewModel> _boxes = new ObservableCollection<BoxViewModel>();
        private bool _showRecentDocuments;
        private Visibility _descriptionBoxVisibility = Visibility.Visible;
        private bool _enableFilter;
        private bool _changeCase;
        private bool _visibilityChipFolder;
        private bool _visibilityRecipientsExceeded;
        private bool _visibilityPopup;
        private bool _isntListRecipientsFull = true;
        private bool _couldVisibleListRecipient;
        private bool _allSelected;
        private string _searchKeyRecipients;
        private string _searchKeyAttachments;

        public NewMailViewModel(IMessageBroker messageBroker, IStatePersister statePersister, ICasesService casesService, INavigationService navigationService, IRecipientsService recipientsService, ILocalizationService localizationService, IAttachmentsService attachmentsService, IMailService mailService, IEnviromentViewModel environment, ISettingsService settingsService)
            : base(messageBroker, navigationService, localizationService, environment)
        {
            _casesService = casesService;
            _recipientsService = recipientsService;
            _attachmentsService = attachmentsService;
            _mailService = mailService;
            _settingsService = settingsService;

            // AddRecipient skips an address already on the target list, so repeated clicks add
            // nothing.
            AddRecipientTO_Command = new DelegateCommand<RecipientInfo>(recipient => AddRecipient(recipient, RecipientTypeInfo.To));
            AddRecipientCC_Command = new DelegateCommand<RecipientInfo>(recipient => AddRecipient(recipient, RecipientTypeInfo.CC));
            AddRecipientBCC_Command = new DelegateCommand<RecipientInfo>(recipient => AddRecipient(recipient, RecipientTypeInfo.BCC));
            OpenCasesScenarionCommand = new DelegateCommand(() =>
            {
                // The flag is set before navigating so OnCaseSelected accepts the answer.
                _awaitingCase = true;
                NavigateTo<ISearchCasesViewModel>(NavigationMode.Push);
            });
            // False opens the folder search to choose the filing folder; true opens it to choose a
            // filter, whose answer arrives through SelectedFilterFolderEvent.
            OpenFoldersScenarionCommand = new DelegateCommand(() => OpenFolders(false));
            FilterFoldersCommand = new DelegateCommand(() => OpenFolders(true));
            ShowChipFolderCommand = new DelegateCommand(() => VisibilityChipFolder = !VisibilityChipFolder);
            MailPatternCommand = new DelegateCommand(() =>
            {
                _awaitingTemplate = true;
                NavigateTo<IMailPatternViewModel>(NavigationMode.Push);
            });
            FileAsDraftCommand = new DelegateCommand(() => RunAsync(() => RunBusy(FileAsDraft)));
            SendAndFileCommand = new DelegateCommand(() => RunAsync(() => RunBusy(SendAndFile)));
            AttachCommand = new DelegateCommand<AttachmentViewModel>(attachment => RunAsync(() => StarDownload(attachment, true, false, false)));
            // Word documents (doc or docx) are converted here, others by the server. For example,
            // "docx" gives local true and server false, while "xlsx" gives local false and server
            // true.
            AttachAsPdfCommand = new DelegateCommand<AttachmentViewModel>(attachment => RunAsync(() => StarDownload(attachment, true, attachment?.IsDocumentDoc == true, attachment?.IsDocumentDoc != true)));

            // The pages this one opens answer after it has been left for them, so it hears of
            // their choice for as long as it lives.
            SubscribeForLifetime<SelectedTemplateEvent, TemplateInfo>(messageBroker, OnTemplateSelected);
            SubscribeForLifetime<BuildCompletedEvent, BuildCompletedEventArgs>(messageBroker, OnBuildCompleted);
            SubscribeForLifetime<SelectedCaseEvent, CaseInfo>(messageBroker, OnCaseSelected);
            SubscribeForLifetime<SelectedFolderEvent, FolderViewModel>(messageBroker, OnFolderSelected);
            SubscribeForLifetime<SelectedFilterFolderEvent, SelectedFilterFolderEventArgs>(messageBroker, args =>
            {
                // Null arguments clear the filter. EnableFilter is then false with FolderFilter
                // already null, so its setter does not reload, and the documents are reloaded
                // here.
                FolderFilter = args?.FolderFilter?.Dto;
                EnableFilter = FolderFilter != null;
                RunAsync(LoadAttachments);
            });
        }

        public CaseInfo SelectedCase
        {
            get { return _selectedCase; }
            set
            {
                if (SetProperty(ref _selectedCase, value))
                {
                    // ChangeCase simply tracks whether a case is set.
                    ChangeCase = value != null;
                }
            }
        }

        /// <summary>
        /// The folder of the case the mail is filed into.
        /// </summary>
        public FolderInfo SelectedFolder
        {
            get { return _selectedFolder; }
            set
            {
                if (SetProperty(ref _selectedFolder, value))
                {
                    // The chip appears whenever a filing folder is set and hides when it is
                    // cleared.
                    VisibilityChipFolder = value != null;
                }
            }
        }

        /// <summary>
        /// The folder the case's documents are filtered by.
        /// </summary>
        public FolderInfo FolderFilter
        {
            get { return _folderFilter; }
            set { SetProperty(ref _folderFilter, value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        /// <summary>
        /// Whether the further steps (an activity, an appointment, a task) follow the filing.
        /// </summary>
        public bool ShowAdditionalSteps
        {
            get { return _showAdditionalSteps; }
            set { SetProperty(ref _showAdditionalSteps, value); }
        }

        public bool ImportAsDetached
        {
            get { return _importAsDetached; }
            set
            {
                if (SetProperty(ref _importAsDetached, value))
                {
                    // A detached import hides the description box. The same flag is passed to the
                    // box built in ShowBox.
                    DescriptionBoxVisibility = value ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Whether a template chosen is taken for this mail.
        /// </summary>
        public bool WatchSelectedTemplate
        {
            get { return _watchSelectedTemplate; }
            set { SetProperty(ref _watchSelectedTemplate, value); }
        }

        /// <summary>
        /// The case's documents offered, of the kinds chosen.
        /// </summary>
        public IEnumerable<AttachmentViewModel> Attachments
        {
            get { return _attachments; }
            set
            {
                if (SetProperty(ref _attachments, value))
                {
                    // ListAttachment is derived, so it is announced with every new list.
                    OnPropertyChanged(nameof(ListAttachment));
                }
            }
        }

        public bool ListAttachment
        {
            // False for a null or empty list.
            get { return Attachments != null && Attachments.Any(); }
        }

        public AttachmentsInfo SelectedAttachment
        {
            get { return _selectedAttachment; }
            set { SetProperty(ref _selectedAttachment, value); }
        }

        /// <summary>
        /// The parties shown, each with its addresses.
        /// </summary>
        public ObservableCollection<WrapperRecipientInfo> Recipients
        {
            get { return _recipients; }
            set { SetProperty(ref _recipients, value); }
        }

        /// <summary>
        /// The parties of the case, before any search.
        /// </summary>
        public ObservableCollection<WrapperRecipientInfo> OriginalRecipients
        {
            get { return _originalRecipients; }
            set { SetProperty(ref _originalRecipients, value); }
        }

        public IEnumerable<RecipientInfo> AllRecipients
        {
            get { return _allRecipients; }
            set { SetProperty(ref _allRecipients, value); }
        }

        /// <summary>
        /// Every party and contact found, each on its own.
        /// </summary>
        public List<WrapperRecipientInfo> AllFlatRecipients
        {
            get { return _allFlatRecipients; }
            set { SetProperty(ref _allFlatRecipients, value); }
        }

        public WrapperRecipientInfo SelectedRecipient
        {
            get { return _selectedRecipient; }
            set { SetProperty(ref _selectedRecipient, value); }
        }

        public TemplateInfo SelectedTemplate
        {
            get { return _selectedTemplate; }
            set { SetProperty(ref _selectedTemplate, value); }
        }

        /// <summary>
        /// The kinds of the case's documents, each chosen or not.
        /// </summary>
        public IEnumerable<FilterItem> FilterAttachmentTypes
        {
            get { return _filterAttachmentTypes; }
            set { SetProperty(ref _filterAttachmentTypes, value); }
        }

        /// <summary>
        /// The box of the case the mail is filed into.
        /// </summary>
        public ObservableCollection<BoxViewModel> Boxes
        {
            get { return _boxes; }
            set { SetProperty(ref _boxes, value); }
        }

        public bool ShowRecentDocuments
        {
            get { return _showRecentDocuments; }
            set { SetProperty(ref _showRecentDocuments, value); }
        }

        public Visibility DescriptionBoxVisibility
        {
            get { return _descriptionBoxVisibility; }
            set { SetProperty(ref _descriptionBoxVisibility, value); }
        }

        /// <summary>
        /// Whether the documents are filtered by a folder.
        /// </summary>
        public bool EnableFilter
        {
            get { return _enableFilter; }
            set
            {
                // Only turning the filter off with a folder set does work here: it drops the
                // folder and reloads all documents. Turning it on waits for the folder chooser.
                if (SetProperty(ref _enableFilter, value) && !value && FolderFilter != null)
                {
                    FolderFilter = null;
                    RunAsync(LoadAttachments);
                }
            }
        }

        /// <summary>
        /// Whether a case is chosen, which can be changed.
        /// </summary>
        public bool ChangeCase
        {
            get { return _changeCase; }
            set { SetProperty(ref _changeCase, value); }
        }

        /// <summary>
        /// Whether the folder the mail is filed into is shown.
        /// </summary>
        public bool VisibilityChipFolder
        {
            get { return _visibilityChipFolder; }
            set { SetProperty(ref _visibilityChipFolder, value); }
        }

        public bool VisibilityRecipientsExceeded
        {
            get { return _visibilityRecipientsExceeded; }
            set { SetProperty(ref _visibilityRecipientsExceeded, value); }
        }

        /// <summary>
        /// Whether the list of the case's documents can be opened.
        /// </summary>
        public bool VisibilityPopup
        {
            get { return _visibilityPopup; }
            set { SetProperty(ref _visibilityPopup, value); }
        }

        public bool IsntListRecipientsFull
        {
            get { return _isntListRecipientsFull; }
            set { SetProperty(ref _isntListRecipientsFull, value); }
        }

        public bool CouldVisibleListRecipient
        {
            get { return _couldVisibleListRecipient; }
            set { SetProperty(ref _couldVisibleListRecipient, value); }
        }

        /// <summary>
        /// Chooses, or leaves out, every kind of document at once.
        /// </summary>
        public bool AllSelected
        {
            get { return _allSelected; }
            set
            {
                // The field is set directly and announced even when unchanged.
                _allSelected = value;
                OnPropertyChanged();
                foreach (var filter in FilterAttachmentTypes ?? Enumerable.Empty<FilterItem>())
                {
                    // Each item's handler is detached while it is set, so OnFilterChanged does not
                    // refilter once per kind; one filter pass follows the loop.
                    filter.PropertyChanged -= OnFilterChanged;
                    filter.Selected = value;
                    filter.PropertyChanged += OnFilterChanged;
                }
                ApplyAttachmentFilter();
            }
        }

        /// <summary>
        /// The text the parties are searched for, a moment after the typing stops.
        /// </summary>
        public string SearchKeyRecipients
        {
            get { return _searchKeyRecipients; }
            set
            {
                if (SetProperty(ref _searchKeyRecipients, value))
                {
                    // The timer field is passed by reference so Debounce can keep its timer there
                    // between keystrokes.
                    Debounce(ref _recipientsTimer, LoadRecipients);
                }
            }
        }

        /// <summary>
        /// The text the documents are searched for, a moment after the typing stops.
        /// </summary>
        public string SearchKeyAttachments
        {
            get { return _searchKeyAttachments; }
            set
            {
                if (SetProperty(ref _searchKeyAttachments, value))
                {
                    Debounce(ref _attachmentsTimer, LoadAttachments);
                }
            }
        }

        public DelegateCommand<RecipientInfo> AddRecipientTO_Command { get; }

        public DelegateCommand<RecipientInfo> AddRecipientCC_Command { get; }

        public DelegateCommand<RecipientInfo> AddRecipientBCC_Command { get; }

        public DelegateCommand OpenCasesScenarionCommand { get; }

        public DelegateCommand OpenFoldersScenarionCommand { get; }

        /// <summary>
        /// Asks the folder search for a folder to filter the documents by.
        /// </summary>
        public DelegateCommand FilterFoldersCommand { get; }

        public DelegateCommand ShowChipFolderCommand { get; }

        public DelegateCommand MailPatternCommand { get; }

        public DelegateCommand FileAsDraftCommand { get; }

        public DelegateCommand SendAndFileCommand { get; }

        public DelegateCommand<AttachmentViewModel> AttachCommand { get; }

        public DelegateCommand<AttachmentViewModel> AttachAsPdfCommand { get; }

        public override Task OnUnloaded()
        {
            // Stopping the timers keeps a search typed just before leaving from running after the
            // page is gone.
            _recipientsTimer?.Stop();
            _attachmentsTimer?.Stop();
            return base.OnUnloaded();
        }

        public override async Task OnDataLoaded()
        {
            // Without a mail nothing is restored or loaded.
            if (MailItem == null)
            {
                return;
            }

            try
            {
                // The draft is restored first, since ShowBox and both loads depend on the case it
                // sets.
                await RestoreDraft();
                // Only a stored bool true turns the steps on; a missing or non-bool setting means
                // off.
                ShowAdditionalSteps = _settingsService?.GetSettings(ShowAdditionalStepsKey) is bool show && show;
                // Reset on every load, which also shows the description box again.
                ImportAsDetached = false;
                ShowBox();
                await LoadRecipients();
                await LoadAttachments();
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
        /// Downloads a document of the case and attaches it to the mail, converted to PDF on this
        /// computer (a Word document) or by the server when asked. A document already attached is
        /// downloaded again only when asked.
        /// </summary>
        public async Task StarDownload(AttachmentViewModel attachment, bool downloadAgain, bool convertLocallyToPdf, bool convertOnServerToPdf)
        {
            var document = attachment?.Attachments;
            // Both commands pass downloadAgain true, so they always download again.
            if (document == null || (attachment.AlreadyAttached && !downloadAgain))
            {
                return;
            }

            // The state is reset before the download, so a retry clears an earlier error.
            attachment.ShowError = false;
            attachment.OkDownload = false;
            attachment.IsDownloading = true;
            attachment.Progress = 0;
            attachment.statusDownloadFile = AttachmentViewModel.StatusDownloadFile.Downloading;
            try
            {
                // The document's own token source is preferred, so one download can be cancelled
                // without the page's token.
                var token = attachment.TokenSource?.Token ?? CancellationToken;
                // A server conversion arrives as PDF, so the file is named .pdf; otherwise the
                // document's own type is used.
                var extension = convertOnServerToPdf ? "pdf" : document.Type;
                var path = TargetPath(document.Name, extension);
                using (var stream = convertOnServerToPdf
                    ? await _attachmentsService.ConvertToPDF(document.ID, token)
                    : await _attachmentsService.GetAttachment(document.ID, token))
                {
                    // Write may change the path when the file is in use, so the final path is read
                    // after it returns.
                    Write(stream, ref path);
                }

                var wrapped = MailItem?.MailItemWrappedInfo;
                // A local conversion needs the wrapped mail and is skipped when the server already
                // converted.
                if (convertLocallyToPdf && !convertOnServerToPdf && wrapped != null)
                {
                    attachment.statusDownloadFile = AttachmentViewModel.StatusDownloadFile.Converting;
                    // For example, "Lease.docx" becomes "Lease.pdf" in the same folder.
                    var pdfPath = Path.ChangeExtension(path, ".pdf");
                    wrapped.ConvertWordToPdf(path, pdfPath, document.Name);
                    // If no PDF appears, the Word file is attached as it is, without an error.
                    if (File.Exists(pdfPath))
                    {
                        path = pdfPath;
                    }
                }

                // Path is written on the same AttachmentsInfo the list shows.
                document.Path = path;
                if (wrapped != null)
                {
                    // With a wrapped mail the file goes through the wrapper. Without one the
                    // document is added to the mail's list unless it is already there.
                    wrapped.AttachmentChanged(path);
                    wrapped.TrackAttachment(document);
                }
                else if (MailItem != null && !MailItem.Attachments.Contains(document))
                {
                    MailItem.Attachments.Add(document);
                }

                attachment.AlreadyAttached = true;
                attachment.OkDownload = true;
                attachment.Progress = 100;
                // On success the status goes back to BeginDownload, ready for another download.
                attachment.statusDownloadFile = AttachmentViewModel.StatusDownloadFile.BeginDownload;
            }
            catch (Exception exception)
            {
                // Every failure, cancellation included, ends here and shows an error on the
                // document.
                attachment.ShowError = true;
                attachment.OkDownload = false;
                attachment.ErrorMessage = exception.Message;
                attachment.DownloadErrorMsg = Localize("KeyDownloadError", "The document could not be attached.");
                attachment.statusDownloadFile = AttachmentViewModel.StatusDownloadFile.Failed;
            }
            finally
            {
                // IsDownloading is cleared on both success and failure.
                attachment.IsDownloading = false;
            }
        }

        /// <summary>
        /// Takes back what a draft kept in the mail's user properties: its case, document,
        /// description and the recipient it was written to.
        /// </summary>
        private async Task RestoreDraft()
        {
            var caseId = UserProperty(Constants.CASE_ID_KEY);
            // Only a positive whole number is taken as a case id.
            if (int.TryParse(caseId, out var id) && id > 0 && _casesService != null)
            {
                SelectedCase = await _casesService.GetCase(id, CancellationToken);
            }

            var documentIds = UserProperty(Constants.KLEOS_DOC_IDS_KEY);
            // Only the first id in the stored list is used; a first entry that does not parse
            // leaves DocumentId unchanged.
            if (documentIds != null && int.TryParse(documentIds.Split(new[] { Constants.SEPARATOR }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(), out var documentId))
            {
                MailItem.DocumentId = documentId;
            }

            var description = UserProperty(DescriptionProperty);
            // A stored description wins. Otherwise a description already set is kept, and only a
            // null one is taken from the mail.
            if (description != null)
            {
                Description = description;
            }
            else if (Description == null)
            {
                Description = MailItem.Description;
            }

            var recipientMail = UserProperty(RecipientMailProperty);
            // This check compares addresses exactly, while AddRecipient ignores case, so a
            // case-only difference is still skipped there.
            if (!string.IsNullOrEmpty(recipientMail) && !MailItem.TO.Any(x => x.Email == recipientMail))
            {
                AddRecipient(new RecipientInfo { Email = recipientMail, Name = recipientMail }, RecipientTypeInfo.To);
            }

            // The case falls back in order: the draft's property, then the mail's AdditionalInfo,
            // then the service by the mail's CaseID.
            if (SelectedCase == null)
            {
                SelectedCase = MailItem.AdditionalInfo?.CaseDTO;
                if (SelectedCase == null && MailItem.CaseID > 0 && _casesService != null)
                {
                    SelectedCase = await _casesService.GetCase(MailItem.CaseID, CancellationToken);
                }
            }
            if (SelectedFolder == null)
            {
                // The folder falls back from AdditionalInfo to the case's folder whose ID matches
                // the mail's FolderID.
                SelectedFolder = MailItem.AdditionalInfo?.FolderDTO ?? SelectedCase?.Folders?.FirstOrDefault(x => x.ID == MailItem.FolderID);
            }
        }

        private string UserProperty(string key)
        {
            // User properties are key and value pairs; the first one with the key is used.
            var property = MailItem?.UserProperties?.FirstOrDefault(x => x.Item1 == key);
            return property?.Item2 == null ? null : Convert.ToString(property.Item2);
        }

        private void SetUserProperty(string key, object value)
        {
            var properties = MailItem?.UserProperties;
            if (properties == null)
            {
                return;
            }

            // The matches are copied first so they can be removed while iterating. Every entry
            // with the key goes, and a null value leaves none.
            foreach (var property in properties.Where(x => x.Item1 == key).ToList())
            {
                properties.Remove(property);
            }
            if (value != null)
            {
                properties.Add(Tuple.Create(key, value));
            }
        }

        /// <summary>
        /// Shows the box of the case and folder the mail is filed into.
        /// </summary>
        private void ShowBox()
        {
            // Without a chosen folder the case's first folder is used.
            var folder = SelectedFolder ?? SelectedCase?.Folders?.FirstOrDefault();
            // The box list is cleared first and then holds at most one box; it stays empty without
            // both a case and a folder.
            Boxes.Clear();
            if (SelectedCase != null && folder != null)
            {
                Boxes.Add(new CaseViewModel(null, SelectedCase, folder, ImportAsDetached, LocalizationService, MessageBroker));
            }
        }

        private async Task LoadRecipients()
        {
            if (_recipientsService == null)
            {
                return;
            }

            // A search key takes precedence over the case. With neither, the lists are emptied.
            var key = SearchKeyRecipients;
            IEnumerable<RecipientInfo> found = null;
            if (!string.IsNullOrEmpty(key))
            {
                found = await _recipientsService.GetRecipients(key, CancellationToken);
            }
            else if (SelectedCase != null)
            {
                found = await _recipientsService.GetRecipients(SelectedCase.ID, CancellationToken);
            }

            var recipients = (found ?? Enumerable.Empty<RecipientInfo>()).ToList();
            var wrappers = recipients.Select(Wrap).ToList();
            AllRecipients = recipients;
            // Each recipient and its Children are flattened through Traverse, and only those with
            // an email are kept, each wrapped on its own.
            AllFlatRecipients = recipients.Traverse(x => x.Children).Where(x => !string.IsNullOrEmpty(x.Email)).Select(x => Wrap(x, false)).ToList();
            // For example, 49 parties give exceeded false and not-full true; 50 give false and
            // false; 51 give true and false, with 50 shown.
            VisibilityRecipientsExceeded = wrappers.Count > MaxRecipients;
            IsntListRecipientsFull = wrappers.Count < MaxRecipients;
            Recipients = new ObservableCollection<WrapperRecipientInfo>(wrappers.Take(MaxRecipients));
            if (string.IsNullOrEmpty(key))
            {
                OriginalRecipients = new ObservableCollection<WrapperRecipientInfo>(wrappers);
            }
            CouldVisibleListRecipient = Recipients.Any();
        }

        private static WrapperRecipientInfo Wrap(RecipientInfo recipient)
        {
            return Wrap(recipient, true);
        }

        private static WrapperRecipientInfo Wrap(RecipientInfo recipient, bool withChildren)
        {
            // A party with children lists its children as its addresses; one without lists itself.
            var emails = withChildren && recipient.Children != null && recipient.Children.Any()
                ? (IEnumerable<RecipientInfo>)recipient.Children
                : new[] { recipient };
            return new WrapperRecipientInfo { Name = recipient.Name, Emails = emails.ToList() };
        }

        private async Task LoadAttachments()
        {
            if (_attachmentsService == null || SelectedCase == null)
            {
                return;
            }

            // A null search key is sent as empty, and a null answer counts as no documents.
            var found = (await _attachmentsService.GetAttachments(SelectedCase.ID, CancellationToken, SearchKeyAttachments ?? string.Empty)) ?? Enumerable.Empty<AttachmentsInfo>();
            if (FolderFilter != null)
            {
                // The folder filter is applied here on the service's answer.
                found = found.Where(x => x.FolderID == FolderFilter.ID);
            }

            var attached = MailItem?.Attachments ?? new List<AttachmentsInfo>();
            _allAttachments = found.Select(x => new AttachmentViewModel
            {
                Attachments = x,
                IsDocumentDoc = string.Equals(x.Type, "doc", StringComparison.OrdinalIgnoreCase) || string.Equals(x.Type, "docx", StringComparison.OrdinalIgnoreCase),
                AlreadyAttached = attached.Any(a => a.ID == x.ID && x.ID > 0),
                TokenSource = new System.Threading.CancellationTokenSource()
            }).ToArray();

            // The old kinds lose their handler before being replaced, so they can no longer
            // refilter the new list.
            foreach (var filter in FilterAttachmentTypes ?? Enumerable.Empty<FilterItem>())
            {
                filter.PropertyChanged -= OnFilterChanged;
            }
            // There is one kind per Tipology, its Value listing that kind's distinct types, such
            // as "doc,docx". Every kind starts selected.
            FilterAttachmentTypes = _allAttachments
                .GroupBy(x => x.Attachments.Tipology)
                .Select(x => new FilterItem
                {
                    Key = x.Key,
                    Value = string.Join(",", x.Select(a => a.Attachments.Type).Where(t => !string.IsNullOrEmpty(t)).Distinct()),
                    Selected = true
                })
                .ToList();
            foreach (var filter in FilterAttachmentTypes)
            {
                filter.PropertyChanged += OnFilterChanged;
            }

            // The field is set directly because the AllSelected setter would reselect each kind
            // and filter again.
            _allSelected = true;
            OnPropertyChanged(nameof(AllSelected));
            ApplyAttachmentFilter();
            // Both flags turn on after any completed load, even one that found nothing.
            ShowRecentDocuments = true;
            VisibilityPopup = true;
        }

        private void OnFilterChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FilterItem.Selected))
            {
                // All is true for an empty list, so with no kinds AllSelected shows as true.
                _allSelected = FilterAttachmentTypes.All(x => x.Selected);
                OnPropertyChanged(nameof(AllSelected));
                ApplyAttachmentFilter();
            }
        }

        private void ApplyAttachmentFilter()
        {
            var kinds = (FilterAttachmentTypes ?? Enumerable.Empty<FilterItem>()).Where(x => x.Selected).Select(x => x.Key).ToList();
            // Only documents of selected kinds are shown; selecting none empties the list.
            Attachments = _allAttachments.Where(x => kinds.Contains(x.Attachments.Tipology)).ToArray();
        }

        /// <summary>
        /// Writes a recipient on the mail's list of that kind, once.
        /// </summary>
        private void AddRecipient(RecipientInfo recipient, RecipientTypeInfo type)
        {
            if (recipient == null || MailItem == null)
            {
                return;
            }

            // Any type other than CC or BCC goes to TO.
            var list = type == RecipientTypeInfo.CC ? MailItem.CC : type == RecipientTypeInfo.BCC ? MailItem.BCC : MailItem.TO;
            // Duplicates are checked within the one list, ignoring case, so an address may sit in
            // both TO and CC.
            if (list.Any(x => string.Equals(x.Email, recipient.Email, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            // A copy carries the requested type, so the chooser's own recipient is not modified.
            var copy = new RecipientInfo
            {
                ID = recipient.ID,
                Name = recipient.Name,
                Email = recipient.Email,
                CasePartyType = recipient.CasePartyType,
                TypeRecipient = recipient.TypeRecipient,
                Type = type
            };
            // With a wrapped mail the wrapper adds the recipient; otherwise the mail's list is
            // changed directly.
            if (MailItem.MailItemWrappedInfo != null)
            {
                MailItem.MailItemWrappedInfo.AddRecipient(copy);
            }
            else
            {
                list.Add(copy);
            }
        }

        private void OpenFolders(bool filter)
        {
            // Choosing a filter clears the flag, so a late answer from an earlier filing-folder
            // chooser is ignored.
            _awaitingFolder = !filter;
            var box = Boxes.OfType<CaseViewModel>().FirstOrDefault();
            if (SelectedCase != null && MailItem != null)
            {
                MailItem.AdditionalInfo.CaseDTO = SelectedCase;
            }
            NavigateTo<ISearchFoldersViewModel>(NavigationMode.Push, new Dictionary<string, object>
            {
                { "CaseVM", box },
                { "IsFilterFolder", filter }
            });
        }

        private void OnTemplateSelected(TemplateInfo template)
        {
            // The flag stays set here; OnBuildCompleted clears it once the compiled mail arrives.
            if (!_awaitingTemplate || !WatchSelectedTemplate || template == null)
            {
                return;
            }

            SelectedTemplate = template;
            NavigateTo<IWizardCreateMailViewModel>(NavigationMode.Push, new Dictionary<string, object>
            {
                { "Template", template },
                { "SelectedId", SelectedCase?.ID ?? MailItem?.CaseID ?? 0 }
            });
        }

        /// <summary>
        /// Writes the mail compiled from the template this page asked for into this mail: its
        /// recipients, subject on one line, text and attachments.
        /// </summary>
        private void OnBuildCompleted(BuildCompletedEventArgs args)
        {
            var compiled = args?.MailItemInfo?.MailItemInfo;
            if (!_awaitingTemplate || compiled == null || MailItem == null)
            {
                return;
            }

            // Cleared before use, so later builds published for other pages are ignored.
            _awaitingTemplate = false;

            foreach (var recipient in compiled.TO ?? new List<RecipientInfo>())
            {
                AddRecipient(recipient, RecipientTypeInfo.To);
            }
            foreach (var recipient in compiled.CC ?? new List<RecipientInfo>())
            {
                AddRecipient(recipient, RecipientTypeInfo.CC);
            }
            foreach (var recipient in compiled.BCC ?? new List<RecipientInfo>())
            {
                AddRecipient(recipient, RecipientTypeInfo.BCC);
            }

            var wrapped = MailItem.MailItemWrappedInfo;
            // "\r\n" is replaced first so a Windows line break gives one space. For example,
            // "Offer\r\nfor lease" becomes "Offer for lease".
            var subject = (compiled.Subject ?? string.Empty).Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
            if (wrapped != null)
            {
                wrapped.SetSubject(subject);
            }
            else
            {
                MailItem.Subject = subject;
            }

            if (!string.IsNullOrEmpty(compiled.Body))
            {
                if (wrapped != null)
                {
                    wrapped.AddBody(compiled.Body);
                    wrapped.SetBodyHtml();
                }
                else
                {
                    // Without a wrapper the template text goes before whatever the mail already
                    // holds.
                    MailItem.Body = compiled.Body + MailItem.Body;
                }
            }

            foreach (var attachment in compiled.Attachments ?? new List<AttachmentsInfo>())
            {
                // Only files that exist are attached, and only through a wrapper; without one the
                // template's attachments are dropped.
                if (!string.IsNullOrEmpty(attachment.Path) && File.Exists(attachment.Path))
                {
                    wrapped?.AttachmentChanged(attachment.Path);
                    wrapped?.TrackAttachment(attachment);
                }
            }
        }

        private void OnCaseSelected(CaseInfo caseInfo)
        {
            if (!_awaitingCase || caseInfo == null)
            {
                return;
            }

            _awaitingCase = false;
            SelectedCase = caseInfo;
            // A new case resets the folder to its first folder, or null when it has none.
            SelectedFolder = caseInfo.Folders?.FirstOrDefault();
            ShowBox();
            // Recipients load before documents, one after the other.
            RunAsync(async () =>
            {
                await LoadRecipients();
                await LoadAttachments();
            });
        }

        private void OnFolderSelected(FolderViewModel folder)
        {
            if (!_awaitingFolder || folder == null)
            {
                return;
            }

            _awaitingFolder = false;
            SelectedFolder = folder.Dto;
            ChangeFolderHelper.SetFolderViewModel(folder, Boxes, false);
        }

        /// <summary>
        /// The case and folder the mail is filed into: the ones chosen, else the box's.
        /// </summary>
        private void PrepareFiling(MailItemInfo mail)
        {
            var box = Boxes.OfType<CaseViewModel>().FirstOrDefault();
            // The chosen case and folder come first, then the box's.
            var caseInfo = SelectedCase ?? box?.CaseDTO;
            var folder = SelectedFolder ?? box?.FolderDTO;
            // The description is copied even when null.
            mail.Description = Description;
            if (caseInfo != null)
            {
                mail.CaseID = caseInfo.ID;
            }
            if (folder != null)
            {
                mail.FolderID = folder.ID;
            }
            // The menu page reads this flag after filing to decide whether to open the next-steps
            // wizard.
            mail.AdditionalInfo.ShowAdditionalSteps = ShowAdditionalSteps;
            mail.AdditionalInfo.CaseDTO = caseInfo;
            mail.AdditionalInfo.FolderDTO = folder;
        }

        /// <summary>
        /// Files the mail as a draft: a mail filed before is stored again as its text, a new one as
        /// a document; the draft keeps in its user properties what it was filed with.
        /// </summary>
        private async Task FileAsDraft()
        {
            var mail = MailItem;
            if (mail == null || _mailService == null)
            {
                return;
            }

            PrepareFiling(mail);
            mail.IsDraft = true;
            // A mail filed before (positive DocumentId) is stored as a text mail file; a new one
            // as a document.
            if (mail.DocumentId > 0)
            {
                mail.MailStoreMode = MailStoreMode.MailFile;
                mail.MailFormat = MailFormat.Text;
            }
            else
            {
                mail.MailStoreMode = MailStoreMode.Document;
            }
            // The wrapped mail is saved as a message before it is stored.
            mail.MailItemWrappedInfo?.Save(MailFormat.Msg, true);

            var documentId = await _mailService.StoreMailMessage(mail, CancellationToken);
            // A non-positive answer leaves the earlier id in place.
            if (documentId > 0)
            {
                mail.DocumentId = documentId;
            }

            // These are the keys RestoreDraft reads back; a null value removes the property.
            SetUserProperty(Constants.CASE_ID_KEY, mail.CaseID > 0 ? mail.CaseID.ToString() : null);
            SetUserProperty(Constants.KLEOS_DOC_IDS_KEY, mail.DocumentId > 0 ? mail.DocumentId.ToString() : null);
            SetUserProperty(DescriptionProperty, Description);
        }

        /// <summary>
        /// Sends the mail; once it has gone, it is filed, as Outlook's message, as a document of the case.
        /// </summary>
        private async Task SendAndFile()
        {
            var mail = MailItem;
            if (mail == null || _mailService == null)
            {
                return;
            }

            PrepareFiling(mail);
            mail.IsDraft = false;
            mail.MailFormat = MailFormat.Msg;
            // The store mode follows the same rule as a draft, but the format is always a message.
            mail.MailStoreMode = mail.DocumentId > 0 ? MailStoreMode.MailFile : MailStoreMode.Document;

            var wrapped = mail.MailItemWrappedInfo;
            if (wrapped != null)
            {
                // Store is passed to the wrapper; it sets IsFilled only when the server returns an
                // id.
                await wrapped.SendMail(mail, Store);
                if (mail.IsFilled)
                {
                    // The after-send action runs only once the mail is marked filed.
                    wrapped.ExecuteActionAfterSend(mail);
                }
            }
            else if (await Store(mail))
            {
                // Without a wrapper the mail is stored first and handed over for sending only when
                // storing succeeded.
                EnvironmentVM?.SendMail(mail, mail.CaseID, mail.FolderID);
            }
        }

        private async Task<bool> Store(MailItemInfo mail)
        {
            var documentId = await _mailService.StoreMailMessage(mail, CancellationToken);
            // A non-positive id means the store failed; the mail is left unchanged.
            if (documentId <= 0)
            {
                return false;
            }

            mail.DocumentId = documentId;
            mail.IsFilled = true;
            return true;
        }

        private static string TargetPath(string name, string extension)
        {
            var folder = Path.Combine(Path.GetTempPath(), "attachments");
            // CreateDirectory does nothing when the folder exists.
            Directory.CreateDirectory(folder);
            var fileName = string.IsNullOrEmpty(name) ? "document" : name;
            foreach (var invalid in Path.GetInvalidFileNameChars())
            {
                // Characters not allowed in file names become underscores.
                fileName = fileName.Replace(invalid, '_');
            }
            // The extension is added unless the name already ends with it, ignoring case. For
            // example, "Lease.DOCX" with "docx" stays as it is, while "Lease" with "pdf" becomes
            // "Lease.pdf".
            if (!string.IsNullOrEmpty(extension) && !fileName.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase))
            {
                fileName += "." + extension;
            }
            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Writes the stream to the path, or beside it under a new name when the file there is in
        /// use.
        /// </summary>
        private static void Write(Stream stream, ref string path)
        {
            var directory = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            // Up to ten attempts: after a failure the name becomes "Lease (1).pdf", then "Lease
            // (2).pdf", and so on. The IOException from the tenth attempt propagates.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    // FileMode.Create overwrites a file that is not in use, and FileShare.None
                    // keeps others out while writing.
                    using (var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        stream.CopyTo(file);
                    }
                    return;
                }
                catch (IOException) when (attempt < 10)
                {
                    path = Path.Combine(directory, name + " (" + attempt + ")" + extension);
                }
            }
        }
    }
}

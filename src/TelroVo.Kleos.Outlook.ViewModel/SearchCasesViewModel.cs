/*
 * Lists cases for the user to pick when filing the selected mails: the recent cases when the
 * search text is empty, otherwise the cases the service finds for it, capped at MaxCases. Typing
 * hands Search to Debounce through _searchTimer; choosing a case publishes SelectedCaseEvent and
 * either goes back to the calling page or, with nowhere to go back to, opens the new-mail or filed
 * page with the choice. On data load it first turns documents left in the mail's user properties
 * into attachments. Changes of the user's status, seen through the user notifier, reload or clear
 * the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Model;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The search of the case to file the selected mails into: the recent cases, or the cases
    /// found for the text typed, a moment after the typing stops.
    /// </summary>
    public class SearchCasesViewModel : PageViewModelBase, ISearchCasesViewModel
    {
        public const int MaxCases = 50;

        private readonly ICasesService _casesService;
        private readonly INotifyPropertyChanged _userNotifier;
        private DispatcherTimer _searchTimer;
        private bool _listCases;
        private bool _visibilityCasesExceeded;
        private bool _visibilityCasesNotFound;
        private IEnumerable<CaseInfo> _cases = Enumerable.Empty<CaseInfo>();
        private bool _isNewMail;
        private CaseInfo _selectedCase;
        private MailItemInfo[] _multipleMailItemSelected;
        private string _searchKey;
        private bool _isSearching;
        private bool _getRecentCase;
        private bool _fileAgain;
        private string _header;
        private bool _canGoBackNavigation;

        /// <param name="userNotifier">tells when the user signs in or out, so that the cases shown
        /// are the user's</param>
        public SearchCasesViewModel(IMessageBroker messageBroker, IEnviromentViewModel environment, ICasesService casesService, IStatePersister statePersister, INavigationService navigationService, ILocalizationService localizationService, INotifyPropertyChanged userNotifier, IAttachmentsService attachmentsService)
            : base(messageBroker, navigationService, localizationService, environment)
        {
            _casesService = casesService;
            _userNotifier = userNotifier;
        }

        public bool ListCases
        {
            get { return _listCases; }
            set { SetProperty(ref _listCases, value); }
        }

        /// <summary>
        /// Whether more cases were found than are shown.
        /// </summary>
        public bool VisibilityCasesExceeded
        {
            get { return _visibilityCasesExceeded; }
            set { SetProperty(ref _visibilityCasesExceeded, value); }
        }

        public bool VisibilityCasesNotFound
        {
            get { return _visibilityCasesNotFound; }
            set { SetProperty(ref _visibilityCasesNotFound, value); }
        }

        public IEnumerable<CaseInfo> Cases
        {
            get { return _cases; }
            set { SetProperty(ref _cases, value); }
        }

        public bool IsNewMail
        {
            get { return _isNewMail; }
            set { SetProperty(ref _isNewMail, value); }
        }

        /// <summary>
        /// The case chosen: the page that asked for it hears of it and is shown again.
        /// </summary>
        public CaseInfo SelectedCase
        {
            get { return _selectedCase; }
            set
            {
                if (SetProperty(ref _selectedCase, value) && value != null)
                {
                    Choose(value);
                }
            }
        }

        /// <summary>
        /// The mails selected together (new mails left out), filed into the case chosen.
        /// </summary>
        public MailItemInfo[] MultipleMailItemSelected
        {
            get { return _multipleMailItemSelected; }
            set { SetProperty(ref _multipleMailItemSelected, value); }
        }

        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                if (SetProperty(ref _searchKey, value))
                {
                    // The timer is kept in _searchTimer so that OnUnloaded can stop a pending
                    // search.
                    Debounce(ref _searchTimer, Search);
                }
            }
        }

        /// <summary>
        /// Whether the cases shown were found for a text, not the recent ones.
        /// </summary>
        public bool IsSearching
        {
            get { return _isSearching; }
            set { SetProperty(ref _isSearching, value); }
        }

        public bool GetRecentCase
        {
            get { return _getRecentCase; }
            set { SetProperty(ref _getRecentCase, value); }
        }

        /// <summary>
        /// Whether a mail already filed is filed again, into another case.
        /// </summary>
        public bool FileAgain
        {
            get { return _fileAgain; }
            set { SetProperty(ref _fileAgain, value); }
        }

        public string Header
        {
            get { return _header; }
            set { SetProperty(ref _header, value); }
        }

        public bool CanGoBackNavigation
        {
            get { return _canGoBackNavigation; }
            set { SetProperty(ref _canGoBackNavigation, value); }
        }

        public override Task OnLoaded()
        {
            // Subscriptions are reset on every load before the selection handler is added again.
            UnsubscribeAll();
            // New mails and null entries are dropped from a multiple selection, and a null array
            // becomes an empty one.
            Subscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(mails =>
                MultipleMailItemSelected = (mails ?? new MailItemInfo[0]).Where(x => x != null && !x.IsNewMail).ToArray());
            if (_userNotifier != null)
            {
                // Removing before adding keeps exactly one OnUserChanged handler however often the
                // page loads.
                _userNotifier.PropertyChanged -= OnUserChanged;
                _userNotifier.PropertyChanged += OnUserChanged;
            }
            return base.OnLoaded();
        }

        public override Task OnUnloaded()
        {
            // Stopping the timer keeps a pending search from running after the page is left.
            _searchTimer?.Stop();
            if (_userNotifier != null)
            {
                _userNotifier.PropertyChanged -= OnUserChanged;
            }
            return base.OnUnloaded();
        }

        public override async Task OnDataLoaded()
        {
            try
            {
                ImportPendingDocuments();
                // The page counts as new mail only for a single new mail not yet filled; any
                // multiple selection, even of one mail, makes it a filing page.
                IsNewMail = !(MultipleMailItemSelected?.Length > 0) && MailItem?.IsNewMail == true && !MailItem.IsFilled;
                CanGoBackNavigation = NavigationService?.CanGoBack ?? false;
                Header = IsNewMail
                    ? Localize("SearchCases_HeaderNewMail", "Choose the case of the new mail")
                    : FileAgain ? Localize("SearchCases_HeaderFileAgain", "Choose the case to file the mail again") : Localize("SearchCases_Header", "Choose the case");
                // Search runs on every data load, so coming back to the page refreshes the list.
                await Search();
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
        /// Attaches to the mail the documents another program left for it (their titles and files
        /// in the mail's user properties), then deletes the files and the properties.
        /// </summary>
        private void ImportPendingDocuments()
        {
            // Both properties must be present; with either missing, nothing is imported and
            // neither is removed.
            var properties = MailItem?.UserProperties;
            var titles = properties?.FirstOrDefault(x => x.Item1 == Constants.KLEOS_DOC_TITLES_KEY);
            var fileNames = properties?.FirstOrDefault(x => x.Item1 == Constants.KLEOS_DOC_FILENAMES_KEY);
            if (titles == null || fileNames == null)
            {
                return;
            }

            var titleList = Split(titles.Item2);
            var files = Split(fileNames.Item2);
            // Titles and files are paired by index: with titles [A, B] and files [x.pdf, y.docx]
            // where y.docx no longer exists, one attachment named A of type pdf is added; a file
            // without a title is named by its file name.
            for (var i = 0; i < files.Length; i++)
            {
                var path = files[i];
                if (!File.Exists(path))
                {
                    continue;
                }

                var attachment = new AttachmentsInfo
                {
                    Name = i < titleList.Length ? titleList[i] : Path.GetFileName(path),
                    Type = Path.GetExtension(path).TrimStart('.'),
                    Path = path
                };
                // A wrapped mail takes the attachment through its wrapper; otherwise the
                // attachment goes straight into the mail's list.
                var wrapped = MailItem.MailItemWrappedInfo;
                if (wrapped != null)
                {
                    wrapped.AttachmentChanged(path);
                    wrapped.TrackAttachment(attachment);
                }
                else
                {
                    MailItem.Attachments.Add(attachment);
                }
                // The file is deleted right after it is attached, and a missing file is skipped,
                // so no file is imported twice.
                File.Delete(path);
            }

            // The properties are removed even when some files were skipped, so a later load
            // returns at the check above.
            properties.Remove(titles);
            properties.Remove(fileNames);
        }

        private static string[] Split(object value)
        {
            // A null or non-string value splits to an empty array, and empty pieces are dropped.
            return (value as string ?? string.Empty).Split(new[] { Constants.SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Shows the cases found for the text typed, or the recent cases when there is none.
        /// </summary>
        private async Task Search()
        {
            if (_casesService == null)
            {
                return;
            }

            var key = SearchKey;
            var searching = !string.IsNullOrEmpty(key);
            // An empty key asks for the recent cases, any other text for the office add-in search;
            // a null result counts as none found.
            var found = ((searching
                ? await _casesService.GetCasesOfficeAddin(key, CancellationToken)
                : await _casesService.GetCases(CancellationToken)) ?? Enumerable.Empty<CaseInfo>()).ToList();
            // If the text changed while the service was awaited, these results are stale and are
            // dropped, leaving the newer search to fill the list.
            if (key != SearchKey)
            {
                return;
            }

            IsSearching = searching;
            GetRecentCase = !searching;
            // With 73 cases found, 50 are shown and VisibilityCasesExceeded is true; with none,
            // the not-found message shows and the list hides.
            VisibilityCasesExceeded = found.Count > MaxCases;
            Cases = found.Take(MaxCases).ToList();
            VisibilityCasesNotFound = found.Count == 0;
            ListCases = found.Count > 0;
        }

        private void Choose(CaseInfo caseInfo)
        {
            MessageBroker?.Publish<SelectedCaseEvent, CaseInfo>(caseInfo);
            // With no navigation service nothing more happens, and with a page behind it goes
            // back; otherwise the case, the selection and FileAgain go to the new-mail or filed
            // page, opened with NavigationMode.Overwrite.
            if (NavigationService == null || NavigationService.CanGoBack)
            {
                NavigationService?.Back();
                return;
            }

            var values = new Dictionary<string, object>
            {
                { "SelectedCase", caseInfo },
                { nameof(MultipleMailItemSelected), MultipleMailItemSelected },
                { nameof(FileAgain), FileAgain }
            };
            if (IsNewMail)
            {
                NavigateTo<INewMailViewModel>(NavigationMode.Overwrite, values);
            }
            else
            {
                NavigateTo<IFiledViewModel>(NavigationMode.Overwrite, values);
            }
        }

        /// <summary>
        /// Being async void, the handler catches every exception itself, since none could reach the
        /// code raising PropertyChanged. Only UserOpStatus changes matter: a signed-in user gets a
        /// fresh search, otherwise the list is emptied.
        /// </summary>
        private async void OnUserChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IEnviromentViewModel.UserOpStatus))
            {
                try
                {
                    if (EnvironmentVM?.GetUserInfo() != null)
                    {
                        await Search();
                    }
                    else
                    {
                        Cases = Enumerable.Empty<CaseInfo>();
                        ListCases = false;
                    }
                }
                catch (Exception exception)
                {
                    ReportError(exception);
                }
            }
        }
    }
}

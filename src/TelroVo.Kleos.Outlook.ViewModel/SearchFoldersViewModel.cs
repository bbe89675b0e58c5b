/*
 * Shows the folder tree of a case and lets the user search it, add a folder, move one by dragging,
 * and pick one to hand back. _tree holds the root FolderViewModels built in OnDataLoaded, while
 * Folders is the list on screen: those roots, or a flat list of matches when SearchKey is set. A
 * new folder lives in _editingFolder until SaveFolder stores it through the folder service or
 * CancelFolder removes it, and CreateFolder cancels any earlier one first, so there is never more
 * than one. The choice goes out as SelectedFolderEvent or, in filter mode,
 * SelectedFilterFolderEvent, followed by navigation back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The folders of a case: searched by name, created, moved by dragging, and one chosen, either
    /// to file into or, in filter mode, to filter the case's documents by.
    /// </summary>
    public class SearchFoldersViewModel : PageViewModelBase, ISearchFoldersViewModel
    {
        /// <summary>
        /// Option key whose value, compared to "true" ignoring case, allows new folders to be
        /// created.
        /// </summary>
        public const string CaseFoldersEnabledKey = "KeyCaseFoldersEnabled";

        private readonly IFolderService _folderService;
        private readonly IOptionService _optionService;
        private readonly List<FolderViewModel> _tree = new List<FolderViewModel>();
        private CaseViewModel _caseVM;
        private bool _isFilterFolder;
        private bool _canCreateNewFolder;
        private bool _canUpdateFolder;
        private int _editingFolderID;
        private string _searchKey;
        private FolderViewModel _selectedFolder;
        private FolderViewModel _editingFolder;

        public SearchFoldersViewModel(IMessageBroker messageBroker, IStatePersister statePersister, INavigationService navigationService, ILocalizationService localizationService, IFolderService folderService, IOptionService optionService, IEnviromentViewModel environment, MailItemInfo mailItem)
            : base(messageBroker, navigationService, localizationService, environment)
        {
            _folderService = folderService;
            _optionService = optionService;
            MailItem = mailItem;

            // Create and save are gated by CanCreateNewFolder and CanUpdateFolder, whose setters
            // raise CanExecuteChanged; NavigateToFiling needs a selected folder.
            CreateFolderCommand = new DelegateCommand(CreateFolder, () => CanCreateNewFolder);
            SaveFolderCommand = new DelegateCommand(() => RunAsync(SaveFolder), () => CanUpdateFolder);
            CancelFolderCommand = new DelegateCommand(CancelFolder);
            NavigateToFilingCommand = new DelegateCommand(NavigateToFiling, () => SelectedFolder != null);
            DroppingFolderCommand = new DelegateCommand<IDroppingElement>(element => RunAsync(() => Drop(element)));
        }

        /// <summary>
        /// The case whose folders are shown.
        /// </summary>
        public CaseViewModel CaseVM
        {
            get { return _caseVM; }
            set { SetProperty(ref _caseVM, value); }
        }

        /// <summary>
        /// Whether the folder chosen filters the case's documents instead of receiving a filing.
        /// </summary>
        public bool IsFilterFolder
        {
            get { return _isFilterFolder; }
            set { SetProperty(ref _isFilterFolder, value); }
        }

        public bool CanCreateNewFolder
        {
            get { return _canCreateNewFolder; }
            set
            {
                if (SetProperty(ref _canCreateNewFolder, value))
                {
                    CreateFolderCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Whether the folder being edited has a name it can be saved with.
        /// </summary>
        public bool CanUpdateFolder
        {
            get { return _canUpdateFolder; }
            set
            {
                if (SetProperty(ref _canUpdateFolder, value))
                {
                    SaveFolderCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public int EditingFolderID
        {
            get { return _editingFolderID; }
            set { SetProperty(ref _editingFolderID, value); }
        }

        /// <summary>
        /// The text the folder names are searched for; the matches are listed flat, and an empty
        /// text shows the tree again.
        /// </summary>
        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                if (SetProperty(ref _searchKey, value))
                {
                    ShowFolders();
                }
            }
        }

        public FolderViewModel SelectedFolder
        {
            get { return _selectedFolder; }
            set
            {
                if (SetProperty(ref _selectedFolder, value))
                {
                    NavigateToFilingCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public ObservableCollection<FolderViewModel> Folders { get; } = new ObservableCollection<FolderViewModel>();

        public DelegateCommand CreateFolderCommand { get; }

        public DelegateCommand SaveFolderCommand { get; }

        public DelegateCommand CancelFolderCommand { get; }

        /// <summary>
        /// Hands the folder chosen back to the page that asked for it.
        /// </summary>
        public DelegateCommand NavigateToFilingCommand { get; }

        /// <summary>
        /// Moves the dragged folder into the folder it is dropped on.
        /// </summary>
        public DelegateCommand<IDroppingElement> DroppingFolderCommand { get; }

        public override async Task OnDataLoaded()
        {
            try
            {
                // Without a case set by the caller, the case of the filed mail is used, with the
                // mail's folder as its default folder.
                if (CaseVM == null && MailItem?.AdditionalInfo?.CaseDTO != null)
                {
                    var caseInfo = MailItem.AdditionalInfo.CaseDTO;
                    CaseVM = new CaseViewModel { ID = caseInfo.ID, Name = caseInfo.Name, Reference = caseInfo.Reference, FolderID = MailItem.FolderID, CaseDTO = caseInfo };
                }

                var foldersEnabled = false;
                IEnumerable<FolderInfo> folders = null;
                if (_folderService != null)
                {
                    // A known case with a positive ID gets its own folders; otherwise the default
                    // folders are loaded.
                    folders = CaseVM != null && CaseVM.ID > 0
                        ? await _folderService.GetFoldersByCaseID(CaseVM.ID, CancellationToken)
                        : await _folderService.GetDefaultFolders(CancellationToken);
                }
                if (_optionService != null)
                {
                    foldersEnabled = string.Equals(await _optionService.GetOptionValueByKey(CaseFoldersEnabledKey, CancellationToken), "true", StringComparison.OrdinalIgnoreCase);
                }

                // The tree is rebuilt from scratch on each load, and IsDefault marks the case's
                // folder at any depth, none when there is no case.
                _tree.Clear();
                foreach (var folder in folders ?? Enumerable.Empty<FolderInfo>())
                {
                    _tree.Add(new FolderViewModel(folder, null, true, LocalizationService));
                }
                foreach (var folder in AllFolders())
                {
                    folder.IsDefault = CaseVM != null && folder.ID == CaseVM.FolderID;
                }

                // Creating folders is off in filter mode, and also off when the option service is
                // missing.
                CanCreateNewFolder = !IsFilterFolder && foldersEnabled;
                ShowFolders();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                ReportError(exception);
            }
        }

        public override Task OnUnloaded()
        {
            // Only the shown list is emptied; _tree keeps its folders until the next load rebuilds
            // it.
            Folders.Clear();
            return base.OnUnloaded();
        }

        /// <summary>
        /// Every folder in the tree at any depth, reached through the children that are
        /// FolderViewModels.
        /// </summary>
        private IEnumerable<FolderViewModel> AllFolders()
        {
            return _tree.Traverse(x => x.Children.OfType<FolderViewModel>());
        }

        private void ShowFolders()
        {
            // Matches are found at any depth by case-insensitive substring, so "inv" finds a
            // nested "Invoices"; folders with no name never match.
            var shown = string.IsNullOrEmpty(SearchKey)
                ? _tree
                : AllFolders().Where(x => x.Name != null && x.Name.IndexOf(SearchKey, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            Folders.Clear();
            foreach (var folder in shown)
            {
                Folders.Add(folder);
            }
        }

        /// <summary>
        /// Adds a new folder, whose name is typed in place, into the folder chosen or at the top.
        /// </summary>
        private void CreateFolder()
        {
            // Any unsaved new folder is dropped first, so at most one is being edited.
            CancelFolder();
            var parent = SelectedFolder;
            // With nothing selected, ParentID 0 puts the folder at the top; ID stays 0 until
            // SaveFolder sets the one the service returns.
            var dto = new FolderInfo { ID = 0, ParentID = parent?.ID ?? 0, Name = string.Empty, IsCaseRelated = true, Children = new List<FolderInfo>() };
            var folder = new FolderViewModel(dto, parent, false, LocalizationService) { IsInEditing = true, IsFocused = true };
            // Watching the name enables Save as soon as it holds non-blank text.
            folder.PropertyChanged += OnEditingFolderChanged;
            _editingFolder = folder;
            EditingFolderID = 0;
            CanUpdateFolder = false;

            if (parent != null)
            {
                // Under a parent, the folder joins that parent's children, which are expanded to
                // show it; at the top, it is added to both _tree and the shown list.
                parent.Children.Add(folder);
                parent.IsExpanded = true;
            }
            else
            {
                _tree.Add(folder);
                Folders.Add(folder);
            }
        }

        private void OnEditingFolderChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FolderViewModel.Name))
            {
                CanUpdateFolder = !string.IsNullOrWhiteSpace(((FolderViewModel)sender).Name);
            }
        }

        private async Task SaveFolder()
        {
            var folder = _editingFolder;
            if (folder == null || _folderService == null || CaseVM == null)
            {
                return;
            }

            // CaseVM must be set; the returned ID replaces 0 and is published in EditingFolderID,
            // and the folder stops being edited and watched.
            var id = await _folderService.SaveFolder(CaseVM.ID, folder.Dto, CancellationToken);
            folder.ID = id;
            folder.IsInEditing = false;
            folder.IsFocused = false;
            folder.PropertyChanged -= OnEditingFolderChanged;
            _editingFolder = null;
            EditingFolderID = id;
            CanUpdateFolder = false;
        }

        /// <summary>
        /// Drops the new folder not saved yet.
        /// </summary>
        private void CancelFolder()
        {
            var folder = _editingFolder;
            if (folder == null)
            {
                return;
            }

            folder.PropertyChanged -= OnEditingFolderChanged;
            _editingFolder = null;
            CanUpdateFolder = false;
            // The folder may sit under a parent or at the top, so it is removed from each place;
            // Remove does nothing where it is absent.
            if (folder.Parent is FolderViewModel parent)
            {
                parent.Children.Remove(folder);
            }
            _tree.Remove(folder);
            Folders.Remove(folder);
        }

        private void NavigateToFiling()
        {
            if (SelectedFolder == null)
            {
                return;
            }

            // Filter mode wraps the folder in SelectedFilterFolderEventArgs; filing mode sends the
            // folder itself.
            if (IsFilterFolder)
            {
                MessageBroker?.Publish<SelectedFilterFolderEvent, SelectedFilterFolderEventArgs>(new SelectedFilterFolderEventArgs { FolderFilter = SelectedFolder });
            }
            else
            {
                MessageBroker?.Publish<SelectedFolderEvent, FolderViewModel>(SelectedFolder);
            }
            NavigationService?.Back();
        }

        private async Task Drop(IDroppingElement element)
        {
            var source = element?.SourceItem as FolderViewModel;
            var target = element?.TargetItem as FolderViewModel;
            // A drop onto the same folder, onto one found in the source's flattened structure, or
            // between items that are not folders is ignored.
            if (source == null || target == null || source == target || source.ToFlattenedStructure().Contains(target) || _folderService == null)
            {
                return;
            }

            // The new parent is saved first, under the case ID or 0 when there is no case, and the
            // tree changes only once the save returns.
            source.Dto.ParentID = target.ID;
            await _folderService.SaveFolder(CaseVM?.ID ?? 0, source.Dto, CancellationToken);

            if (source.Parent is FolderViewModel oldParent)
            {
                oldParent.Children.Remove(source);
            }
            // A root being moved leaves _tree and the shown list; the target is expanded so the
            // moved folder stays visible.
            _tree.Remove(source);
            Folders.Remove(source);
            target.Children.Add(source);
            source.Parent = target;
            target.IsExpanded = true;
        }
    }
}

/*
 * Wraps one FolderInfo as a tree node and builds the child nodes from its Children once, in the
 * constructor. The node reads ID, Name, Path and IsCaseRelated straight through the wrapped
 * FolderInfo, so a new Dto re-raises all of them. Replacing the Dto does not rebuild Children. On
 * a filing row, the file name in AttachmentDto is split at its last dot into an editable name and
 * a fixed extension. The commands switch the rename and focus flags that the edit box binds to.
 */
using System;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// A case folder in a tree, and, on a filing, the row of the mail or attachment going into it
    /// (its AttachmentDto), whose name can be edited there.
    /// </summary>
    public class FolderViewModel : BoxViewModel
    {
        /// <summary>
        /// Attachments with this extension cannot be renamed through ManageAttachmentEditCommand.
        /// The comparison ignores case, so "a.MSG" is blocked too.
        /// </summary>
        private const string MailExtension = ".msg";

        /// <summary>
        /// May be null. Then a new Name changes only _dto.Name and leaves UnlocalizedName as it
        /// was.
        /// </summary>
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// A root starts its Path afresh even when its parent is a FolderViewModel.
        /// </summary>
        private readonly bool _isRoot;
        private FolderInfo _dto;
        private AttachmentsInfo _attachmentDto;
        /// <summary>
        /// Rows start visible.
        /// </summary>
        private bool _isVisible = true;
        private bool _isDefault;
        private bool _changeRequired;
        private bool _isAttachmentInEditing;
        private bool _isFocused;
        private bool _isInEditing;

        public FolderViewModel(FolderInfo dto, IHierarchicalViewModel parent = null, bool isRoot = false, ILocalizationService localizationService = null)
            : base(parent)
        {
            // Every property reads through _dto, so a null one is refused at once.
            _dto = dto ?? throw new ArgumentNullException(nameof(dto));
            _isRoot = isRoot;
            _localizationService = localizationService;

            if (dto.Children != null)
            {
                foreach (var child in dto.Children)
                {
                    // Children are never roots and share the localization service. Their Path
                    // chains through this node.
                    Children.Add(new FolderViewModel(child, this, false, localizationService));
                }
            }

            ManageAttachmentEditCommand = new DelegateCommand(() =>
            {
                // For "letter.MSG" the extension ".MSG" matches, so the edit state is not toggled.
                if (!string.Equals(AttachmentExtension, MailExtension, StringComparison.OrdinalIgnoreCase))
                {
                    IsAttachmentInEditing = !IsAttachmentInEditing;
                }
            });
            ManageFocusRenameCommand = new DelegateCommand(() => IsFocused = true);
            TextChangedTextBoxCommand = new DelegateCommand<string>(text =>
            {
                // Blank or whitespace-only text is ignored and the previous name is kept. Passing
                // it on would leave only the extension, for example ".pdf".
                if (!string.IsNullOrWhiteSpace(text))
                {
                    AttachmentName = text;
                }
            });
            LostFocusRenameCommand = new DelegateCommand(() =>
            {
                IsAttachmentInEditing = false;
                IsFocused = false;
            });
            // Can run only while IsInEditing. The IsInEditing setter raises RaiseCanExecuteChanged
            // so the bound control follows.
            ResetFolderNameCommand = new DelegateCommand(() => Name = string.Empty, () => IsInEditing);
        }

        public FolderInfo Dto
        {
            get { return _dto; }
            set
            {
                // A null value is ignored. All four dependents read through _dto, so each is
                // raised. Children's Paths are not raised.
                if (value != null && SetProperty(ref _dto, value))
                {
                    OnPropertyChanged(nameof(ID));
                    OnPropertyChanged(nameof(Name));
                    OnPropertyChanged(nameof(Path));
                    OnPropertyChanged(nameof(IsCaseRelated));
                }
            }
        }

        public override int ID
        {
            get { return _dto.ID; }
            set
            {
                if (_dto.ID != value)
                {
                    // Rows moved by ChangeFolderHelper end up holding the same FolderInfo as the
                    // target folder. A write here changes that shared object, but only this view
                    // model raises the change.
                    _dto.ID = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The folder's name in the user's language; a new name is also written into the folder's
        /// multi-language name.
        /// </summary>
        public override string Name
        {
            get { return _dto.Name; }
            set
            {
                // Returning early on an equal value avoids rewriting the multi-language name
                // without need.
                if (_dto.Name == value)
                {
                    return;
                }

                _dto.Name = value;
                if (_localizationService != null)
                {
                    // With no multi-language name yet, one is started from the value. Otherwise
                    // only the value for the user's language is replaced.
                    _dto.UnlocalizedName = string.IsNullOrEmpty(_dto.UnlocalizedName)
                        ? _localizationService.InitializeMultistring(value)
                        : _localizationService.SetLocalizedValue(_dto.UnlocalizedName, value);
                }
                OnPropertyChanged();
                // Path is built from Name.
                OnPropertyChanged(nameof(Path));
            }
        }

        /// <summary>
        /// The folder's place in its case, as \\Root\Child.
        /// </summary>
        public string Path
        {
            get
            {
                var parentFolder = Parent as FolderViewModel;
                // Root "Case" gives "\\Case". Its child "Mail" gives "\\Case\Mail". A parent that
                // is not a FolderViewModel makes this node start the path.
                return _isRoot || parentFolder == null ? @"\\" + Name : parentFolder.Path + @"\" + Name;
            }
        }

        public bool IsCaseRelated
        {
            get { return _dto.IsCaseRelated; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        public bool IsDefault
        {
            get { return _isDefault; }
            set { SetProperty(ref _isDefault, value); }
        }

        public AttachmentsInfo AttachmentDto
        {
            get { return _attachmentDto; }
            set
            {
                if (SetProperty(ref _attachmentDto, value))
                {
                    OnPropertyChanged(nameof(AttachmentName));
                    OnPropertyChanged(nameof(AttachmentExtension));
                }
            }
        }

        /// <summary>
        /// The attachment's file name without its extension; a new name keeps the extension.
        /// </summary>
        public string AttachmentName
        {
            get
            {
                var name = _attachmentDto?.Name ?? string.Empty;
                // A dot at index 0 does not count. "a.v2.pdf" gives "a.v2", ".profile" stays
                // whole, and "README" has no dot and stays whole.
                var dot = name.LastIndexOf('.');
                return dot > 0 ? name.Substring(0, dot) : name;
            }
            set
            {
                if (_attachmentDto == null)
                {
                    return;
                }

                // The extension is read from the current name before the assignment. With name
                // "report.pdf", setting " final " gives "final.pdf". A null value gives just
                // ".pdf".
                _attachmentDto.Name = (value ?? string.Empty).Trim() + AttachmentExtension;
                OnPropertyChanged();
            }
        }

        public string AttachmentExtension
        {
            get
            {
                var name = _attachmentDto?.Name ?? string.Empty;
                var dot = name.LastIndexOf('.');
                // Same dot rule as AttachmentName, so name plus extension rebuild the full name.
                // ".profile" has no extension.
                return dot > 0 ? name.Substring(dot) : string.Empty;
            }
        }

        /// <summary>
        /// Set when the user asked to move this row to another folder, until it is moved.
        /// </summary>
        public bool ChangeRequired
        {
            get { return _changeRequired; }
            set { SetProperty(ref _changeRequired, value); }
        }

        public bool IsAttachmentInEditing
        {
            get { return _isAttachmentInEditing; }
            set
            {
                if (SetProperty(ref _isAttachmentInEditing, value))
                {
                    // The inverse flag is derived, so it is raised with it.
                    OnPropertyChanged(nameof(IsNotAttachmentInEditing));
                }
            }
        }

        public bool IsNotAttachmentInEditing
        {
            get { return !_isAttachmentInEditing; }
        }

        public bool IsFocused
        {
            get { return _isFocused; }
            set { SetProperty(ref _isFocused, value); }
        }

        /// <summary>
        /// Set while the folder's own name is being edited (a new or renamed folder).
        /// </summary>
        public bool IsInEditing
        {
            get { return _isInEditing; }
            set
            {
                if (SetProperty(ref _isInEditing, value))
                {
                    OnPropertyChanged(nameof(IsNotInEditing));
                    // Makes ResetFolderNameCommand re-evaluate its condition, which reads
                    // IsInEditing.
                    ResetFolderNameCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool IsNotInEditing
        {
            get { return !_isInEditing; }
        }

        public DelegateCommand ManageAttachmentEditCommand { get; }

        public DelegateCommand ManageFocusRenameCommand { get; }

        public DelegateCommand<string> TextChangedTextBoxCommand { get; }

        public DelegateCommand LostFocusRenameCommand { get; }

        public DelegateCommand ResetFolderNameCommand { get; }
    }
}

/*
 * Builds the view models directly and checks their state after each property set or command run.
 * Each test creates its own instances; the folder tests also get a localization service from
 * CreateLocalizationService, which initializes it before use. The box tests cover the description
 * flag, flattening children with and without a filter, removal of the lazy-loading placeholder on
 * expansion, and expansion that reaches the parent. The folder tests follow an attachment name
 * through splitting into name and extension, trimmed renaming and edit mode, then reset a folder
 * name. The last test only sets attachment properties and reads them back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.KleosOutlookAddIn;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Localizations;
using TelroVo.Kleos.Outlook.ViewModel;

namespace AddIn_Test_Project.Tests.ViewModel
{
    [TestClass]
    public class SimpleViewModelCoverageTests
    {
        [TestMethod]
        public void BoxViewModel_PropertiesCommandsAndChildrenRoundTrip()
        {
            BoxViewModel box = new BoxViewModel(null)
            {
                ID = 7,
                Name = "Parent",
                Description = "description",
                FolderName = "folder"
            };

            // With Description already set, the add command is expected to turn ThereIsDescription
            // on. The remove command must also clear Description to an empty string, not null.
            box.AddDescriptionToAttachmentCommand.Execute();
            Assert.IsTrue(box.ThereIsDescription);

            box.RemoveDescriptionToAttachmentCommand.Execute();
            Assert.IsFalse(box.ThereIsDescription);
            Assert.AreEqual(string.Empty, box.Description);

            // ID, Name and FolderName are read back after the selection toggle to show that
            // IsAreaSelected leaves them unchanged.
            box.IsAreaSelected = true;
            Assert.AreEqual(7, box.ID);
            Assert.AreEqual("Parent", box.Name);
            Assert.AreEqual("folder", box.FolderName);
            Assert.IsTrue(box.IsAreaSelected);

            box.IsAreaSelected = false;
            Assert.IsFalse(box.IsAreaSelected);

            BoxViewModel child = new BoxViewModel(null) { Name = "Child" };
            box.Children.Add(child);

            // Flattening a box with one child is expected to yield 2 items, the box and the child,
            // without checking their order. The filtered call with x == child must return only the
            // child.
            List<IHierarchicalViewModel> flattened = box.ToFlattenedStructure().ToList();

            Assert.AreEqual(2, flattened.Count);
            CollectionAssert.Contains(flattened, box);
            CollectionAssert.Contains(flattened, child);
            CollectionAssert.AreEqual(
                new IHierarchicalViewModel[] { child },
                box.ToFlattenedStructure(x => x == child).ToList());
        }

        [TestMethod]
        public void HierarchicalViewModel_LazyExpansionAndParentExpansionAreStable()
        {
            // With lazy loading on, a new box starts with 1 placeholder child. Setting IsExpanded
            // is expected to drop it, leaving 0 children, while IsExpanded stays true.
            BoxViewModel lazy = new BoxViewModel(null, containsLazyLoading: true);
            Assert.AreEqual(1, lazy.Children.Count);

            lazy.IsExpanded = true;

            Assert.IsTrue(lazy.IsExpanded);
            Assert.AreEqual(0, lazy.Children.Count);

            BoxViewModel parent = new BoxViewModel(null);
            BoxViewModel child = new BoxViewModel(parent);
            // Expanding the child is expected to expand the parent given to its constructor, and
            // Parent must be that same instance.
            child.IsExpanded = true;
            child.IsSelected = true;

            Assert.IsTrue(parent.IsExpanded);
            Assert.IsTrue(child.IsSelected);
            Assert.AreSame(parent, child.Parent);
        }

        [TestMethod]
        public void FolderViewModel_LoadsChildrenAndAttachmentCommandsUseRealDtos()
        {
            LocalizationService localization = CreateLocalizationService();
            FolderInfo childDto = new FolderInfo { ID = 11, Name = "Child", Children = new List<FolderInfo>() };
            FolderInfo rootDto = new FolderInfo
            {
                ID = 10,
                Name = "Root",
                IsCaseRelated = true,
                Children = new List<FolderInfo> { childDto }
            };

            // The root DTO holds one child DTO, so a Children count of 1 shows the view model
            // builds children from the DTO. For the name Root, Path is expected to be two
            // backslashes followed by Root. The attachment name original.pdf splits into
            // AttachmentName original and AttachmentExtension .pdf.
            FolderViewModel folder = new FolderViewModel(rootDto, localizationService: localization)
            {
                AttachmentDto = new AttachmentsInfo { Name = "original.pdf" }
            };

            Assert.AreEqual(10, folder.ID);
            Assert.AreEqual("Root", folder.Name);
            Assert.AreEqual(@"\\Root", folder.Path);
            Assert.IsTrue(folder.IsCaseRelated);
            Assert.AreEqual(1, folder.Children.Count);
            Assert.AreSame(rootDto, folder.Dto);
            Assert.IsTrue(folder.IsVisible);
            Assert.IsFalse(folder.IsDefault);
            Assert.AreEqual("original", folder.AttachmentName);
            Assert.AreEqual(".pdf", folder.AttachmentExtension);

            // A name padded with spaces is expected to be trimmed and joined to the kept
            // extension, giving renamed.pdf in the DTO.
            folder.AttachmentName = " renamed ";
            Assert.AreEqual("renamed.pdf", folder.AttachmentDto.Name);

            folder.ManageAttachmentEditCommand.Execute();
            Assert.IsTrue(folder.IsAttachmentInEditing);
            Assert.IsFalse(folder.IsNotAttachmentInEditing);

            folder.ManageFocusRenameCommand.Execute();
            Assert.IsTrue(folder.IsFocused);

            // An empty string from the text box must keep the last name, renamed. A non-empty
            // value such as final is applied like a rename, giving final.pdf.
            folder.TextChangedTextBoxCommand.Execute(string.Empty);
            Assert.AreEqual("renamed", folder.AttachmentName);

            folder.TextChangedTextBoxCommand.Execute("final");
            Assert.AreEqual("final.pdf", folder.AttachmentDto.Name);

            // Losing focus ends edit mode: both editing flags flip back and the focus flag clears.
            folder.LostFocusRenameCommand.Execute();
            Assert.IsFalse(folder.IsAttachmentInEditing);
            Assert.IsTrue(folder.IsNotAttachmentInEditing);
            Assert.IsFalse(folder.IsFocused);

            // CanExecute on the reset command is checked only after entering edit mode and
            // changing the name. After it runs, Name is expected to be empty and IsNotInEditing
            // false.
            folder.IsInEditing = true;
            folder.Name = "temporary";
            Assert.IsTrue(folder.ResetFolderNameCommand.CanExecute());
            folder.ResetFolderNameCommand.Execute();
            Assert.AreEqual(string.Empty, folder.Name);
            Assert.IsFalse(folder.IsNotInEditing);
        }

        [TestMethod]
        public void FolderViewModel_EmailAttachmentsDoNotEnterEditMode()
        {
            FolderViewModel folder = new FolderViewModel(
                new FolderInfo { ID = 1, Name = "Inbox", Children = new List<FolderInfo>() },
                isRoot: true,
                localizationService: CreateLocalizationService());

            // For a .msg attachment the edit command is expected to leave edit mode off. A name
            // with no dot gives the whole name and an empty extension.
            folder.AttachmentDto = new AttachmentsInfo { Name = "message.msg" };

            folder.ManageAttachmentEditCommand.Execute();

            Assert.IsFalse(folder.IsAttachmentInEditing);
            Assert.AreEqual("message", folder.AttachmentName);
            Assert.AreEqual(".msg", folder.AttachmentExtension);

            folder.AttachmentDto = new AttachmentsInfo { Name = "without-extension" };
            Assert.AreEqual("without-extension", folder.AttachmentName);
            Assert.AreEqual(string.Empty, folder.AttachmentExtension);
        }

        [TestMethod]
        public void AttachmentViewModel_PropertiesRoundTrip()
        {
            // Each value set in the initializer must read back unchanged, and the DTO and token
            // source must come back as the same instances.
            AttachmentsInfo dto = new AttachmentsInfo { ID = 3, Name = "document.docx", Type = "docx", Size = 1024 };
            CancellationTokenSource tokenSource = new CancellationTokenSource();

            AttachmentViewModel vm = new AttachmentViewModel
            {
                Attachments = dto,
                Progress = 42.5,
                IsDownloading = true,
                ErrorMessage = "error",
                InfoAttachment = false,
                OkDownload = true,
                TokenSource = tokenSource,
                DownloadErrorMsg = "download failed",
                ShowError = true,
                AlreadyAttached = true,
                KeyAsPDF = "pdf-key",
                IsDocumentDoc = true,
                statusDownloadFile = AttachmentViewModel.StatusDownloadFile.AlreadyUploadedToAwsFinish
            };

            Assert.AreSame(dto, vm.Attachments);
            Assert.AreEqual(42.5, vm.Progress);
            Assert.IsTrue(vm.IsDownloading);
            Assert.AreEqual("error", vm.ErrorMessage);
            Assert.IsFalse(vm.InfoAttachment);
            Assert.IsTrue(vm.OkDownload);
            Assert.AreSame(tokenSource, vm.TokenSource);
            Assert.AreEqual("download failed", vm.DownloadErrorMsg);
            Assert.IsTrue(vm.ShowError);
            Assert.IsTrue(vm.AlreadyAttached);
            Assert.AreEqual("pdf-key", vm.KeyAsPDF);
            Assert.IsTrue(vm.IsDocumentDoc);
            Assert.AreEqual(
                AttachmentViewModel.StatusDownloadFile.AlreadyUploadedToAwsFinish,
                vm.statusDownloadFile);
        }

        /// <summary>
        /// Creates a localization service on a new settings service and initializes it with the
        /// invariant culture before returning it for the folder view model constructors.
        /// </summary>
        private static LocalizationService CreateLocalizationService()
        {
            LocalizationService service = new LocalizationService(settingsService: new SettingsService());
            service.Initialize(CultureInfo.InvariantCulture);
            return service;
        }
    }
}

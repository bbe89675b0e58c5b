/*
 * Exercises view models, mail data objects and helpers of the Outlook add-in with real instances
 * and inline lambdas instead of a mocking library. Each test builds its objects, calls the public
 * members under test, then asserts the state left behind. MailItemWrappedInfo takes a long
 * positional list of delegates, so each lambda's place in that list decides which public method
 * reaches it, and the tests rely on that order. The private helpers at the end supply a wrapped
 * mail whose callbacks pass values through or do nothing, a localization service fixed to the
 * invariant culture, and a runner that executes WPF page construction on a single-threaded
 * apartment thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.KleosOutlookAddIn;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Localizations;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.ViewModel
{
    [TestClass]
    public class SimpleNoMockCoverageTests
    {
        /// <summary>
        /// Calls SetFolderViewModel with its flag false and expects three things. Every child of
        /// the case marked ChangeRequired takes the required folder's info, attachment folder ID
        /// and description. The case itself takes the folder's ID and name. The flags are cleared
        /// afterwards.
        /// </summary>
        [TestMethod]
        public void ChangeFolderHelper_UpdatesAllFoldersWithRealViewModels()
        {
            // FolderViewModel's constructor needs a LocalizationService, so one is built before
            // any folder view model.
            LocalizationService localization = CreateLocalizationService();
            // The target folder's ID of 70 is the value later expected on the case, on both
            // children's attachments and through each child's Dto.
            FolderInfo targetFolder = new FolderInfo
            {
                ID = 70,
                Name = "Target",
                UnlocalizedName = "Target",
                BoxType = FolderType.Inbox,
                Children = new List<FolderInfo>()
            };
            FolderInfo firstFolderInfo = new FolderInfo
            {
                ID = 1,
                Name = "First",
                Children = new List<FolderInfo>()
            };
            FolderInfo secondFolderInfo = new FolderInfo
            {
                ID = 2,
                Name = "Second",
                Children = new List<FolderInfo>()
            };
            // The case is passed as the parent to each FolderViewModel and also holds them in
            // Children. The children are added by hand after construction, and the helper finds
            // them through that list.
            CaseViewModel caseVm = new CaseViewModel { ID = 7, Name = "Case" };
            // ChangeRequired is true on both children, so both are expected to be retargeted. Each
            // carries its own attachment so the asserts can check that both attachments were
            // updated.
            FolderViewModel first = new FolderViewModel(firstFolderInfo, caseVm, true, localization)
            {
                AttachmentDto = new AttachmentsInfo { Name = "first.pdf" },
                ChangeRequired = true
            };
            FolderViewModel second = new FolderViewModel(secondFolderInfo, caseVm, true, localization)
            {
                AttachmentDto = new AttachmentsInfo { Name = "second.pdf" },
                ChangeRequired = true
            };
            caseVm.Children.Add(first);
            caseVm.Children.Add(second);
            // SetFolderViewModel takes a collection of BoxViewModel, so the single case is wrapped
            // in a one-item ObservableCollection.
            var listOfCase = new System.Collections.ObjectModel.ObservableCollection<BoxViewModel> { caseVm };
            // The required folder has no parent case. Only its FolderInfo and Description are
            // expected to reach the children.
            FolderViewModel requiredFolder = new FolderViewModel(targetFolder, null, true, localization)
            {
                Description = "Target description"
            };

            // The last argument is false here. The second test passes true and checks only the
            // children, so only this call is shown to update the case's FolderID and FolderName.
            ChangeFolderHelper.SetFolderViewModel(requiredFolder, listOfCase, false);

            Assert.AreEqual(70, caseVm.FolderID);
            Assert.AreEqual("Target", caseVm.FolderName);
            // AreSame, not AreEqual: each child's Dto is expected to be the very FolderInfo
            // instance the required folder was built from.
            Assert.AreSame(targetFolder, first.Dto);
            Assert.AreSame(targetFolder, second.Dto);
            // Tracing the update: the target ID 70 is written onto each child's
            // AttachmentDto.FolderID, while the attachment names stay as they were.
            Assert.AreEqual(70, first.AttachmentDto.FolderID);
            Assert.AreEqual(70, second.AttachmentDto.FolderID);
            // Only the first child's description is checked, and it matches the text set on the
            // required folder.
            Assert.AreEqual("Target description", first.Description);
            // Both flags are expected to be false once the folder has been applied.
            Assert.IsFalse(first.ChangeRequired);
            Assert.IsFalse(second.ChangeRequired);
        }

        /// <summary>
        /// With the flag true, only children marked ChangeRequired are expected to take the
        /// required folder. The unmarked child keeps ID 1 and name "Keep", while the marked one
        /// becomes ID 15, "Detached".
        /// </summary>
        [TestMethod]
        public void ChangeFolderHelper_UpdatesOnlyRequiredFolderWhenDetached()
        {
            LocalizationService localization = CreateLocalizationService();
            CaseViewModel caseVm = new CaseViewModel { ID = 8, Name = "Case" };
            FolderViewModel unchanged = new FolderViewModel(
                new FolderInfo { ID = 1, Name = "Keep", Children = new List<FolderInfo>() },
                caseVm,
                true,
                localization)
            {
                // Set to false on purpose, so this child is the control that must not be touched.
                ChangeRequired = false
            };
            FolderViewModel changed = new FolderViewModel(
                new FolderInfo { ID = 2, Name = "Change", Children = new List<FolderInfo>() },
                caseVm,
                true,
                localization)
            {
                // Only the child that changes gets an attachment, because only its attachment
                // folder ID is asserted.
                AttachmentDto = new AttachmentsInfo { Name = "changed.docx" },
                ChangeRequired = true
            };
            caseVm.Children.Add(unchanged);
            caseVm.Children.Add(changed);
            FolderInfo requiredFolderInfo = new FolderInfo { ID = 15, Name = "Detached", Children = new List<FolderInfo>() };
            // As in the first test, the required folder has a null parent.
            FolderViewModel required = new FolderViewModel(requiredFolderInfo, null, true, localization);

            // The case collection is built inline. No assert reads the case's own folder fields
            // after this call.
            ChangeFolderHelper.SetFolderViewModel(required, new System.Collections.ObjectModel.ObservableCollection<BoxViewModel> { caseVm }, true);

            // ID and Name on the unchanged child still show the FolderInfo it was constructed
            // with.
            Assert.AreEqual(1, unchanged.ID);
            Assert.AreEqual("Keep", unchanged.Name);
            // On the changed child, ID and Name now report the required folder's values, 15 and
            // "Detached".
            Assert.AreEqual(15, changed.ID);
            Assert.AreEqual("Detached", changed.Name);
            // The attachment's folder ID follows the new folder: 15.
            Assert.AreEqual(15, changed.AttachmentDto.FolderID);
        }

        /// <summary>
        /// Reads back simple properties of several core data types. The only derived values checked
        /// are OfficeMemberInfo.Gender and Type, which the asserts tie to Genre and IsLegal.
        /// </summary>
        [TestMethod]
        public void CoreModelDtos_RoundTripRemainingSimpleProperties()
        {
            // Genre "F" with IsLegal true is expected to give Female and Person.
            OfficeMemberInfo officeMember = new OfficeMemberInfo
            {
                ID = 3,
                FullName = "Alex Smith",
                IsActived = true,
                Genre = "F",
                IsLegal = true
            };
            Assert.AreEqual(RecipientGenreInfo.Female, officeMember.Gender);
            Assert.AreEqual(RecipientType.Person, officeMember.Type);
            // Changing to "M" with IsLegal false gives Male and Office. By these asserts, IsLegal
            // true maps to Person and false to Office.
            officeMember.Genre = "M";
            officeMember.IsLegal = false;
            Assert.AreEqual(RecipientGenreInfo.Male, officeMember.Gender);
            Assert.AreEqual(RecipientType.Office, officeMember.Type);
            // A Genre other than the two tested letters is expected to fall back to Unknown.
            officeMember.Genre = "unknown";
            Assert.AreEqual(RecipientGenreInfo.Unknown, officeMember.Gender);

            // The two Guids are random on every run and are not asserted. Only the fixed values
            // are read back.
            MailItemWizardInfo wizard = new MailItemWizardInfo
            {
                OperationGuid = Guid.NewGuid(),
                CompilationGuid = Guid.NewGuid(),
                Terminated = true,
                Succeded = true,
                OutFileExt = ".docx",
                CaseId = 10,
                TemplateId = 20,
                IsCommonTempalte = true,
                TemplateInfoRequests = new[]
                {
                    new TemplateRequestInfo { Question = "Q", Answer = "A", InputType = InputType.Text }
                }
            };
            Assert.IsTrue(wizard.Terminated);
            Assert.IsTrue(wizard.Succeded);
            Assert.AreEqual(".docx", wizard.OutFileExt);
            Assert.AreEqual(10, wizard.CaseId);
            Assert.AreEqual(20, wizard.TemplateId);
            Assert.IsTrue(wizard.IsCommonTempalte);
            // Single() also requires exactly one request in the array and throws if there are none
            // or several.
            Assert.AreEqual("A", wizard.TemplateInfoRequests.Single().Answer);

            // DefaultFolder is a nested FolderInfo, and the assert reads its name through the
            // template.
            TemplateInfo template = new TemplateInfo
            {
                Id = 4,
                Name = "Template",
                Subject = "Subject",
                To = "to@example.invalid",
                CC = "cc@example.invalid",
                BCC = "bcc@example.invalid",
                IsLocal = true,
                DefaultFolder = new FolderInfo { ID = 5, Name = "Folder", Children = new List<FolderInfo>() }
            };
            Assert.AreEqual(4, template.Id);
            Assert.IsTrue(template.IsLocal);
            Assert.AreEqual("Folder", template.DefaultFolder.Name);

            // ReceivedTime is compared with a freshly built DateTime, which relies on DateTime
            // value equality.
            CaseDetectionParameterInfo parameters = new CaseDetectionParameterInfo
            {
                SubjectEMail = "Subject",
                Senders = "sender@example.invalid",
                Recipients = "to@example.invalid",
                FolderTipology = 2,
                ThreadID = "thread",
                EmailUniqueID = "unique",
                ReceivedTime = new DateTime(2024, 1, 2)
            };
            Assert.AreEqual("thread", parameters.ThreadID);
            Assert.AreEqual("unique", parameters.EmailUniqueID);
            Assert.AreEqual(new DateTime(2024, 1, 2), parameters.ReceivedTime);

            // ResultService and LoggedUser carry the same success, code and message fields.
            // LoggedUser also has a Content object, set here to a new instance.
            ResultService result = new ResultService { IsSuccess = false, ErrorCode = 401, ErrorMessage = "Denied" };
            LoggedUser loggedUser = new LoggedUser { Content = new WkContext(), IsSuccess = true, ErrorCode = 0, ErrorMessage = string.Empty };
            Assert.IsFalse(result.IsSuccess);
            Assert.AreEqual(401, result.ErrorCode);
            Assert.AreEqual("Denied", result.ErrorMessage);
            Assert.IsTrue(loggedUser.IsSuccess);
            Assert.IsNotNull(loggedUser.Content);
        }

        /// <summary>
        /// Covers two ways of building a MailItemInfo: filling a default instance with an object
        /// initializer, and wrapping a MailItemWrappedInfo.
        /// </summary>
        [TestMethod]
        public void MailItemInfo_DefaultAndWrappedConstructionUsePublicMembers()
        {
            RecipientInfo sender = new RecipientInfo { ID = 1, Name = "Sender", Email = "sender@example.invalid", Type = RecipientTypeInfo.To };
            RecipientInfo to = new RecipientInfo { ID = 2, Name = "To", Email = "to@example.invalid", Type = RecipientTypeInfo.To };
            RecipientInfo cc = new RecipientInfo { ID = 3, Name = "Cc", Email = "cc@example.invalid", Type = RecipientTypeInfo.CC };
            RecipientInfo bcc = new RecipientInfo { ID = 4, Name = "Bcc", Email = "bcc@example.invalid", Type = RecipientTypeInfo.BCC };
            // The attachment is added to the mail below. An AreSame check later confirms the list
            // keeps this instance.
            AttachmentsInfo attachment = new AttachmentsInfo { ID = 5, Name = "document.pdf", Type = "pdf", Size = 123 };

            // Most settable members are assigned here. Only a subset is read back by the asserts
            // that follow.
            MailItemInfo mail = new MailItemInfo
            {
                ExternalMail = true,
                Subject = "Subject",
                Body = "Body",
                BodyHtml = "<p>Body</p>",
                From = sender,
                TO = new List<RecipientInfo> { to },
                CC = new List<RecipientInfo> { cc },
                BCC = new List<RecipientInfo> { bcc },
                Attachments = new List<AttachmentsInfo> { attachment },
                IsNewMail = true,
                BoxType = FolderType.Sent,
                EntryId = "entry",
                ParentEntryId = "parent",
                FileData = new byte[] { 1, 2, 3 },
                Priority = MailPriority.High,
                Sensitivity = MailSensitivity.Confidential,
                CaseID = 7,
                FolderID = 8,
                ThreadID = "thread",
                Description = "Description",
                MailCategory = "Filed",
                MailFormat = MailFormat.Msg,
                MailStoreMode = MailStoreMode.AddIn,
                IsFilled = true,
                IsDraft = true,
                MailDate = new DateTime(2024, 2, 3),
                DocumentId = 9,
                UserProperties = new List<Tuple<string, object>> { Tuple.Create("A", (object)"B") },
                NotCheckFollowUp = true
            };
            // AdditionalInfo is never assigned above, so this non-null check shows the default
            // constructor creates it.
            Assert.IsNotNull(mail.AdditionalInfo);
            Assert.IsTrue(mail.ExternalMail);
            Assert.AreEqual("Subject", mail.Subject);
            Assert.AreEqual("<p>Body</p>", mail.BodyHtml);
            // AreSame on the sender and on each Single() element checks that the mail keeps the
            // recipient and attachment instances it was given, one per list.
            Assert.AreSame(sender, mail.From);
            Assert.AreSame(to, mail.TO.Single());
            Assert.AreSame(cc, mail.CC.Single());
            Assert.AreSame(bcc, mail.BCC.Single());
            Assert.AreSame(attachment, mail.Attachments.Single());
            Assert.AreEqual(FolderType.Sent, mail.BoxType);
            Assert.AreEqual(MailSensitivity.Confidential, mail.Sensitivity);
            Assert.AreEqual(MailStoreMode.AddIn, mail.MailStoreMode);
            Assert.IsTrue(mail.IsFilled);
            Assert.IsTrue(mail.IsDraft);
            Assert.AreEqual(9, mail.DocumentId);
            // UserProperties has to be cast to IList of tuples before Single() can be used. Item2
            // of the one tuple must be "B".
            Assert.AreEqual("B", ((IList<Tuple<string, object>>)mail.UserProperties).Single().Item2);
            // GetUniqueID only has to return a non-empty string for this populated mail. Its
            // format is not checked.
            Assert.IsFalse(string.IsNullOrEmpty(mail.GetUniqueID()));

            // The helper's callbacks pass values through or do nothing, so these calls exercise
            // the wrapped info's setters without outside effects.
            MailItemWrappedInfo wrapped = CreateWrappedMailInfo();
            wrapped.SetSender(sender);
            wrapped.AddRecipient(to);
            wrapped.AddRecipient(cc);
            wrapped.AddRecipient(bcc);
            wrapped.SetSubject("Wrapped subject");
            wrapped.SetBody("Wrapped body");
            // SetBodyHtml takes no text. The HTML comes from the parameterless getter delegate
            // supplied to the constructor.
            wrapped.SetBodyHtml();
            wrapped.SetPriority(MailPriority.Low);
            wrapped.TrackAttachment(attachment);
            wrapped.SetAttachments(new[] { attachment });
            wrapped.SetMailCategory("WrappedCategory");
            // The wrapping constructor is expected to keep a reference: AreSame demands the same
            // wrapped instance back through MailItemWrappedInfo.
            MailItemInfo fromWrapped = new MailItemInfo(wrapped);
            Assert.AreSame(wrapped, fromWrapped.MailItemWrappedInfo);
        }

        /// <summary>
        /// Calls most public methods of MailItemWrappedInfo. Each delegate records its arguments
        /// into a local, and the asserts check every local. Locals start as null, zero or a
        /// different enum value, so a callback that was never reached leaves a value that fails its
        /// assert.
        /// </summary>
        [TestMethod]
        public void MailItemWrappedInfo_PublicMethodsInvokeInlineCallbacks()
        {
            // Starts as Html so that the later Msg assert proves Save passed a different format to
            // the save delegate.
            MailFormat savedFormat = MailFormat.Html;
            bool? savedAsDraft = null;
            string addedAttachmentPath = null;
            string savedAttachmentName = null;
            string convertedWordPath = null;
            string convertedPdfPath = null;
            string convertedAttachmentPath = null;
            InspectorCloseOption? closeOption = null;
            MailItemInfo sentMail = null;
            MailItemInfo openedAfterSend = null;
            MailItemInfo detachedMail = null;
            Exception sendError = null;
            bool? panelVisibility = null;
            string preparedBody = null;
            string preparedConstant = null;
            // Incremented by the last delegate. ClearUserProperties is called once, so exactly 1
            // is expected.
            int clearCount = 0;
            RecipientInfo capturedSender = null;
            List<RecipientInfo> capturedRecipients = new List<RecipientInfo>();

            // The delegates are positional. Their order matches, in turn, saving, adding a
            // recipient, setting the sender, the subject and body transforms, the HTML getter, a
            // property getter, priority, attachment added, saving an attachment, the thread id,
            // sending, another property getter, after-send, send error, category, Word-to-PDF,
            // closing the inspector, the detached window, panel visibility, a prepared email and
            // clearing properties. Swapping two lambdas of the same shape would still compile, but
            // the wrong assert would fail.
            MailItemWrappedInfo wrapped = new MailItemWrappedInfo(
                (format, draft) =>
                {
                    savedFormat = format;
                    savedAsDraft = draft;
                    // Returns "saved-" plus the format name. Save passes Msg, so Path is expected
                    // to become "saved-Msg".
                    return "saved-" + format;
                },
                callbackRecipient => capturedRecipients.Add(callbackRecipient),
                callbackRecipient => capturedSender = callbackRecipient,
                callbackSubject => callbackSubject + "!",
                callbackBody => callbackBody + "!",
                () => "<html>body</html>",
                callbackProperty => callbackProperty == "Subject" ? (object)"Changed subject" : null,
                callbackPriority => callbackPriority,
                callbackPath => addedAttachmentPath = callbackPath,
                callbackAttachment =>
                {
                    savedAttachmentName = callbackAttachment.Name;
                    // Builds the returned path from the attachment name. "file.pdf" becomes the
                    // path asserted for SaveAttachmentOnDisk's result.
                    return @"C:\temp\" + callbackAttachment.Name;
                },
                () => "thread-from-callback",
                (callbackMail, callback) =>
                {
                    sentMail = callbackMail;
                    // The send delegate runs the supplied continuation and blocks on it with
                    // GetAwaiter().GetResult(). SendMail therefore finishes before the asserts,
                    // with the continuation given as x => Task.FromResult(true).
                    callback(callbackMail).GetAwaiter().GetResult();
                },
                callbackProperty => callbackProperty == "Custom" ? (object)"Custom value" : null,
                callbackMail => openedAfterSend = callbackMail,
                (exception, callbackMail) => sendError = exception,
                callbackCategory => callbackCategory + "-stored",
                (word, pdf, callbackAttachmentPath) =>
                {
                    convertedWordPath = word;
                    convertedPdfPath = pdf;
                    convertedAttachmentPath = callbackAttachmentPath;
                },
                option => closeOption = option,
                callbackMail => detachedMail = callbackMail,
                visible => panelVisibility = visible,
                (callbackBody, constant) =>
                {
                    preparedBody = callbackBody;
                    preparedConstant = constant;
                },
                () => clearCount++);

            RecipientInfo sender = new RecipientInfo { Name = "Sender", Email = "sender@example.invalid" };
            RecipientInfo to = new RecipientInfo { Type = RecipientTypeInfo.To, Name = "To", Email = "to@example.invalid" };
            RecipientInfo cc = new RecipientInfo { Type = RecipientTypeInfo.CC, Name = "Cc", Email = "cc@example.invalid" };
            RecipientInfo bcc = new RecipientInfo { Type = RecipientTypeInfo.BCC, Name = "Bcc", Email = "bcc@example.invalid" };
            AttachmentsInfo attachment = new AttachmentsInfo { Name = "file.pdf", Path = @"C:\temp\file.pdf" };
            MailItemInfo mail = new MailItemInfo { Subject = "Mail" };

            wrapped.SetSender(sender);
            wrapped.AddRecipient(to);
            wrapped.AddRecipient(cc);
            wrapped.AddRecipient(bcc);
            wrapped.SetSubject("Subject");
            wrapped.SetBody("Body");
            wrapped.SetBodyHtml();
            wrapped.SetPriority(MailPriority.High);
            wrapped.SetPath(@"C:\temp\mail.msg");
            // Save runs after SetPath. Path is expected to be "saved-Msg", the save delegate's
            // return value, rather than the path set just before, with draft passed as false.
            wrapped.Save();
            wrapped.AttachmentChanged(@"C:\temp\attachment.pdf");
            wrapped.TrackAttachment(attachment);
            // The attachment is tracked, removed, then supplied again through SetAttachments. Only
            // the save-on-disk result for it is asserted.
            wrapped.RemoveAttachment(attachment);
            wrapped.SetAttachments(new[] { attachment });
            wrapped.ConvertWordToPdf("in.docx", "out.pdf", "attachment.docx");
            string savedAttachment = wrapped.SaveAttachmentOnDisk(attachment);
            // The send continuation returns a completed task, so blocking here cannot wait
            // indefinitely.
            wrapped.SendMail(mail, x => Task.FromResult(true)).GetAwaiter().GetResult();
            wrapped.ExecuteActionAfterSend(mail);
            wrapped.SetMailCategory("Category");
            wrapped.CloseActiveInspector(InspectorCloseOption.SaveAndClose);
            wrapped.ShowDetachedWindow(mail);
            string threadId = wrapped.GetThreadId();
            string body = wrapped.AddBody("body");
            string html = wrapped.AddBodyHtml();
            wrapped.ShowHidePanelAddin(true);
            wrapped.NewPreparedEmail("body", "constant");
            wrapped.ClearUserProperties();

            Assert.AreSame(sender, capturedSender);
            CollectionAssert.Contains(capturedRecipients, to);
            CollectionAssert.Contains(capturedRecipients, cc);
            CollectionAssert.Contains(capturedRecipients, bcc);
            // Each list holds one entry, so AddRecipient is expected to file each recipient by its
            // Type into TO, CC or BCC.
            Assert.AreEqual(1, wrapped.TO.Count);
            Assert.AreEqual(1, wrapped.CC.Count);
            Assert.AreEqual(1, wrapped.BCC.Count);
            // The subject transform appends "!", so "Subject" is stored as "Subject!".
            Assert.AreEqual("Subject!", wrapped.Subject);
            Assert.AreEqual("!", wrapped.Body);
            Assert.AreEqual("<html>body</html>", wrapped.BodyHtml);
            Assert.AreEqual(MailPriority.High, wrapped.Priority);
            Assert.AreEqual("saved-Msg", wrapped.Path);
            Assert.AreEqual(MailFormat.Msg, savedFormat);
            // savedAsDraft was null until the save delegate ran, so .Value would throw if Save
            // never reached it.
            Assert.IsFalse(savedAsDraft.Value);
            Assert.AreEqual(@"C:\temp\attachment.pdf", addedAttachmentPath);
            Assert.AreEqual("file.pdf", savedAttachmentName);
            Assert.AreEqual(@"C:\temp\file.pdf", savedAttachment);
            Assert.AreEqual("in.docx", convertedWordPath);
            Assert.AreEqual("out.pdf", convertedPdfPath);
            Assert.AreEqual("attachment.docx", convertedAttachmentPath);
            Assert.AreSame(mail, sentMail);
            // The category delegate appends "-stored", and the stored category is its return
            // value.
            Assert.AreEqual("Category-stored", wrapped.MailCategory);
            Assert.AreEqual(InspectorCloseOption.SaveAndClose, closeOption);
            Assert.AreSame(mail, detachedMail);
            Assert.AreEqual("thread-from-callback", threadId);
            Assert.AreEqual("body!", body);
            Assert.AreEqual("<html>body</html>", html);
            Assert.IsTrue(panelVisibility.Value);
            Assert.AreEqual("body", preparedBody);
            Assert.AreEqual("constant", preparedConstant);
            // Exactly one call, so ClearUserProperties invoked the clear delegate once.
            Assert.AreEqual(1, clearCount);
            // Still null: the error delegate was not called during SendMail.
            Assert.IsNull(sendError);
        }

        /// <summary>
        /// A MailItemInfo built around a wrapped info is expected to mirror it. Setter calls and
        /// direct adds and removes on the wrapped collections show up through the mail's properties
        /// with no extra call.
        /// </summary>
        [TestMethod]
        public void WrappedMailInfo_CollectionAndPropertyChangesUpdateMailItemInfo()
        {
            MailItemWrappedInfo wrapped = CreateWrappedMailInfo();
            // The mail is built before any change to the wrapped info, so every later value has to
            // reach it after construction.
            MailItemInfo mail = new MailItemInfo(wrapped);
            RecipientInfo sender = new RecipientInfo { Name = "Sender", Email = "sender@example.invalid" };
            RecipientInfo to = new RecipientInfo { Name = "To", Email = "to@example.invalid", Type = RecipientTypeInfo.To };
            RecipientInfo cc = new RecipientInfo { Name = "Cc", Email = "cc@example.invalid", Type = RecipientTypeInfo.CC };
            RecipientInfo bcc = new RecipientInfo { Name = "Bcc", Email = "bcc@example.invalid", Type = RecipientTypeInfo.BCC };
            AttachmentsInfo attachment = new AttachmentsInfo { Name = "sync.pdf" };
            Tuple<string, object> property = Tuple.Create("Kleos", (object)"Value");

            wrapped.SetSender(sender);
            wrapped.SetSubject("Subject");
            wrapped.SetBody("Body");
            wrapped.SetBodyHtml();
            wrapped.SetPriority(MailPriority.High);
            wrapped.SetMailCategory("Filed");
            // The collections are changed directly rather than through AddRecipient, and the mail
            // is still expected to see the items.
            wrapped.TO.Add(to);
            wrapped.CC.Add(cc);
            wrapped.BCC.Add(bcc);
            // UserProperties is cast to ObservableCollection to add the tuple. The cast throws if
            // another collection type is returned.
            wrapped.AttachmentsInfos.Add(attachment);
            ((System.Collections.ObjectModel.ObservableCollection<Tuple<string, object>>)wrapped.UserProperties).Add(property);

            Assert.AreEqual("Subject", mail.Subject);
            Assert.AreEqual("Body", mail.Body);
            // The HTML comes from the helper's fixed getter, "<html>body</html>", not from any
            // argument.
            Assert.AreEqual("<html>body</html>", mail.BodyHtml);
            Assert.AreEqual(MailPriority.High, mail.Priority);
            CollectionAssert.Contains(mail.TO.ToList(), to);
            CollectionAssert.Contains(mail.CC.ToList(), cc);
            CollectionAssert.Contains(mail.BCC.ToList(), bcc);
            CollectionAssert.Contains(mail.Attachments.ToList(), attachment);
            CollectionAssert.Contains(((IList<Tuple<string, object>>)mail.UserProperties).ToList(), property);

            // Removing every item is expected to empty the mail's matching collections to a count
            // of zero.
            wrapped.TO.Remove(to);
            wrapped.CC.Remove(cc);
            wrapped.BCC.Remove(bcc);
            wrapped.AttachmentsInfos.Remove(attachment);
            ((System.Collections.ObjectModel.ObservableCollection<Tuple<string, object>>)wrapped.UserProperties).Remove(property);

            Assert.AreEqual(0, mail.TO.Count);
            Assert.AreEqual(0, mail.CC.Count);
            Assert.AreEqual(0, mail.BCC.Count);
            Assert.AreEqual(0, mail.Attachments.Count);
            Assert.AreEqual(0, ((IList<Tuple<string, object>>)mail.UserProperties).Count);
        }

        /// <summary>
        /// MailChanged is given a property name, reads that name's value through the getter
        /// delegates, and stores the result on the wrapped info. The dictionary supplies what each
        /// name returns.
        /// </summary>
        [TestMethod]
        public void WrappedMailInfo_MailChangedUsesCallbackValues()
        {
            RecipientInfo to = new RecipientInfo { Name = "To", Email = "to@example.invalid", Type = RecipientTypeInfo.To };
            RecipientInfo cc = new RecipientInfo { Name = "Cc", Email = "cc@example.invalid", Type = RecipientTypeInfo.CC };
            RecipientInfo bcc = new RecipientInfo { Name = "Bcc", Email = "bcc@example.invalid", Type = RecipientTypeInfo.BCC };
            AttachmentsInfo attachment = new AttachmentsInfo { Name = "changed.pdf" };
            Tuple<string, object> property = Tuple.Create("Changed", (object)123);
            // Both HTMLBody and BodyHtml are keys. Importance holds a MailPriority, and the list
            // keys hold typed lists for recipients, attachments and user properties.
            var values = new Dictionary<string, object>
            {
                { "Subject", "Changed subject" },
                { "Body", "Changed body" },
                { "HTMLBody", "<p>Changed</p>" },
                { "BodyHtml", "<p>Changed</p>" },
                { "Importance", MailPriority.Low },
                { "To", new List<RecipientInfo> { to } },
                { "CC", new List<RecipientInfo> { cc } },
                { "BCC", new List<RecipientInfo> { bcc } },
                { "Attachments", new List<AttachmentsInfo> { attachment } },
                { "UserProperties", new List<Tuple<string, object>> { property } },
            };
            // Both property-getter positions read the same dictionary, and any name missing from
            // it gives null.
            var wrapped = new MailItemWrappedInfo(
                (format, draft) => "saved",
                recipient => { },
                recipient => { },
                subject => subject,
                body => body,
                () => "<html>body</html>",
                propertyName => values.ContainsKey(propertyName) ? values[propertyName] : null,
                priority => priority,
                path => { },
                dto => dto.Path,
                () => "thread",
                (mail, callback) => callback(mail).GetAwaiter().GetResult(),
                propertyName => values.ContainsKey(propertyName) ? values[propertyName] : null,
                mail => { },
                (exception, mail) => { },
                category => category,
                (word, pdf, path) => { },
                option => { },
                mail => { },
                visible => { },
                (body, constant) => { },
                () => { });

            wrapped.MailChanged("Subject");
            wrapped.MailChanged("Body");
            wrapped.MailChanged("HTMLBody");
            wrapped.MailChanged("BodyHtml");
            wrapped.MailChanged("Importance");
            wrapped.MailChanged("To");
            wrapped.MailChanged("CC");
            wrapped.MailChanged("BCC");
            wrapped.MailChanged("Attachments");
            // UserPropertiesChanged returns a task and is blocked on so its work completes before
            // the asserts.
            wrapped.UserPropertiesChanged("UserProperties").GetAwaiter().GetResult();
            // "Unknown" has no key, so the getter returns null. The asserts that follow still see
            // the earlier values, so this call is expected neither to throw nor to overwrite them.
            wrapped.MailChanged("Unknown");

            // Only subject, body, priority and the three recipient lists are checked. HTML,
            // attachments and user properties are not asserted.
            Assert.AreEqual("Changed subject", wrapped.Subject);
            Assert.AreEqual("Changed body", wrapped.Body);
            Assert.AreEqual(MailPriority.Low, wrapped.Priority);
            CollectionAssert.Contains(wrapped.TO.ToList(), to);
            CollectionAssert.Contains(wrapped.CC.ToList(), cc);
            CollectionAssert.Contains(wrapped.BCC.ToList(), bcc);
        }

        /// <summary>
        /// Builds WizardCreateMailViewModel with a real MessageBroker, and null for the three
        /// dependencies passed after it. Construction is expected to succeed and to expose its
        /// state and commands.
        /// </summary>
        [TestMethod]
        public void WizardCreateMailViewModel_ConstructsAndExposesPublicState()
        {
            MessageBroker broker = new MessageBroker();
            LocalizationService localization = CreateLocalizationService();
            // The same broker goes to the environment view model and to the wizard.
            EnviromentViewModel environment = new EnviromentViewModel(null, broker, null);
            WizardCreateMailViewModel viewModel = new WizardCreateMailViewModel(
                broker,
                null,
                null,
                null,
                localization,
                environment)
            {
                Template = new TemplateInfo { Id = 5, Name = "Template", IsLocal = true },
                SelectedId = 12,
                MailItemTemplateInfo = new MailItemWizardInfo { CaseId = 2, TemplateId = 5 },
                RequestsInfoViewModel = new List<RequestInfoViewModel>
                {
                    new RequestInfoViewModel(new TemplateRequestInfo { Question = "Question", Answer = "Answer", InputType = InputType.Text }, "Error")
                }
            };

            Assert.AreEqual(5, viewModel.Template.Id);
            Assert.AreEqual(12, viewModel.SelectedId);
            Assert.AreEqual(2, viewModel.MailItemTemplateInfo.CaseId);
            Assert.AreEqual("Answer", viewModel.RequestsInfoViewModel.Single().Answer);
            // Both commands exist right after construction, with no other call needed.
            Assert.IsNotNull(viewModel.CancelCommand);
            Assert.IsNotNull(viewModel.OkCommand);
            // The environment instance passed in is returned as EnvironmentVM.
            Assert.AreSame(environment, viewModel.EnvironmentVM);
        }

        /// <summary>
        /// WPF elements require an STA thread, so the page constructors run through RunOnSta. The
        /// Windows category lets test runs filter this test.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void SimplePageConstructors_LoadXamlWithoutExternalObjects()
        {
            RunOnSta(() =>
            {
                // Each constructor loads its own XAML. Any exception it throws is caught on the
                // worker thread and rethrown by RunOnSta.
                var pages = new System.Windows.FrameworkElement[]
                {
                    new TelroVo.Kleos.Outlook.View.Activity(),
                    new TelroVo.Kleos.Outlook.View.Filed(),
                    new TelroVo.Kleos.Outlook.View.Splash(),
                    new TelroVo.Kleos.Outlook.View.WizardCreateMail(),
                    new TelroVo.Kleos.Outlook.View.WizardNextSteps()
                };
                foreach (var page in pages)
                {
                    Assert.IsNotNull(page);
                    page.DataContext = null;
                }
            });
        }

        /// <summary>
        /// Builds a wrapped mail whose delegates do nothing or pass values through. Subject, body,
        /// priority and category come back unchanged, HTML is always
        /// "&lt;html&gt;body&lt;/html&gt;", both property getters return null, and send runs its
        /// continuation synchronously.
        /// </summary>
        private static MailItemWrappedInfo CreateWrappedMailInfo()
        {
            return new MailItemWrappedInfo(
                (format, draft) => "saved",
                recipient => { },
                recipient => { },
                subject => subject,
                body => body,
                () => "<html>body</html>",
                property => null,
                priority => priority,
                path => { },
                attachment => attachment.Path,
                () => "thread",
                (mail, callback) => callback(mail).GetAwaiter().GetResult(),
                property => null,
                mail => { },
                (exception, mail) => { },
                category => category,
                (word, pdf, path) => { },
                option => { },
                mail => { },
                visible => { },
                (body, constant) => { },
                () => { });
        }

        /// <summary>
        /// Initializes localization with the invariant culture so lookups do not depend on the
        /// culture of the machine running the tests.
        /// </summary>
        private static LocalizationService CreateLocalizationService()
        {
            LocalizationService service = new LocalizationService(new SettingsService());
            service.Initialize(CultureInfo.InvariantCulture);
            return service;
        }

        /// <summary>
        /// Runs the action on a new STA thread, waits up to 20 seconds, and rethrows on the calling
        /// thread any exception the action raised.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            Exception captured = null;
            // An unhandled exception on this worker thread would not reach the test framework as a
            // failure, so it is stored for the calling thread.
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    captured = ex;
                }
            });
            // The apartment state has to be set before Start, and STA is what WPF objects need.
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the process alive, so a hung action left behind
            // after the timeout cannot block shutdown.
            thread.IsBackground = true;
            thread.Start();
            // Join returns false after 20 seconds. Assert.Fail then throws, and the thread is left
            // running.
            if (!thread.Join(TimeSpan.FromSeconds(20)))
            {
                Assert.Fail("STA test thread timed out.");
            }
            if (captured != null)
            {
                // throw captured rethrows the stored exception object, so the test fails with its
                // type and message, while its stack trace restarts at this line.
                throw captured;
            }
        }
    }
}

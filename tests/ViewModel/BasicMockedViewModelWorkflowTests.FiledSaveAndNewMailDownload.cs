/*
 * Tests that drive FiledViewModel and NewMailViewModel against one BasicMocks bundle per test,
 * with each test body run as an async lambda through RunOnSta. Each test sets up the mocks, then
 * builds a view model with its mail item, description and case or folder choices. It then runs a
 * command or download and checks the mock's stored mails, documents, settings and navigations,
 * plus flags on the mail item or AttachmentViewModel. In the NewMail tests the draft and send view
 * models share the same mocks, so the stored-mail count goes from 1 after the draft to 2 after the
 * send.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Model;
using TelroVo.Kleos.Outlook.ViewModel;

namespace AddIn_Test_Project.Tests.ViewModel
{
    public partial class BasicMockedViewModelWorkflowTests
    {
        /// <summary>
        /// With SaveAttachmentsSeparately on, the filing view model is expected to switch to
        /// detached import and hide the description box. Each folder child under the single box is
        /// selected and given its own description.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void Filed_DetachedSaveStoresMailAndAttachmentsWithBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                // The setting is written before construction and loading, because the
                // ImportAsDetached check after OnDataLoaded expects the view model to have read it
                // by then.
                mocks.Settings.SaveSettings(true, "SaveAttachmentsSeparately");
                // mocks.Broker fills both the second and the last constructor parameter.
                var viewModel = new FiledViewModel(mocks.Environment, mocks.Broker, mocks.Cases, mocks.Folders, mocks.Mail, mocks.State, mocks.Navigation, mocks.Localization, mocks.Settings, mocks.Broker)
                {
                    MailItem = Samples.MailItem(false),
                    Description = "detached filing"
                };
                // The dispatcher is attached before OnLoaded so that work queued during loading
                // has a dispatcher to run on.
                AttachDispatcher(viewModel);

                // OnLoaded must come before OnDataLoaded. DrainDispatcher then lets queued work
                // finish, so Boxes is populated before it is read.
                await viewModel.OnLoaded();
                await viewModel.OnDataLoaded();
                DrainDispatcher();

                Assert.IsTrue(viewModel.ImportAsDetached);
                Assert.AreEqual(Visibility.Collapsed, viewModel.DescriptionBoxVisibility);
                // Single throws unless exactly one box exists, and Cast throws if any child is not
                // a FolderViewModel.
                var children = viewModel.Boxes.Single().Children.Cast<FolderViewModel>().ToList();
                // The test needs more than one child, so at least two selected items reach the
                // save.
                Assert.IsTrue(children.Count > 1);
                foreach (var child in children)
                {
                    child.IsSelected = true;
                    child.Description = "attachment description";
                }

                // Execute is not awaited. The condition on the mock's counters gates the
                // assertions below, and it accepts any positive document count rather than an
                // exact one.
                viewModel.SaveMailCommand.Execute();
                SpinUntil(() => mocks.Mail.StoredMailCount == 1 && mocks.Mail.StoredDocumentCount > 0);

                // Every child got the same description, so this holds whichever stored document
                // the mock reports.
                Assert.AreEqual("attachment description", mocks.Mail.StoredDocument.Description);
                // The save is expected to leave the SaveAttachmentsSeparately setting true.
                Assert.AreEqual(true, mocks.Settings.GetSettings("SaveAttachmentsSeparately"));
                // After saving, the view model is expected to navigate to a target whose name
                // contains IMenuViewModel.
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IMenuViewModel")));
                await viewModel.OnUnloaded();
            });
        }

        /// <summary>
        /// With two items in MultipleMailItemSelected, saving is expected to store each message,
        /// and each one takes the view model's own Description.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void Filed_MultipleMailSelectionSavesEachMessageWithBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var viewModel = new FiledViewModel(mocks.Environment, mocks.Broker, mocks.Cases, mocks.Folders, mocks.Mail, mocks.State, mocks.Navigation, mocks.Localization, mocks.Settings, mocks.Broker)
                {
                    MailItem = Samples.MailItem(false),
                    Description = "bulk filing"
                };
                AttachDispatcher(viewModel);
                await viewModel.OnLoaded();
                await viewModel.OnDataLoaded();
                DrainDispatcher();
                // The test confirms there is one box before it switches to the multiple selection.
                Assert.AreEqual(1, viewModel.Boxes.Count);
                // Two distinct sample items are set, so the wait below expects exactly two stored
                // mails.
                viewModel.MultipleMailItemSelected = new MailItemInfo[] { Samples.MailItem(false), Samples.MailItem(false) };

                viewModel.SaveMailCommand.Execute();
                SpinUntil(() => mocks.Mail.StoredMailCount == 2);

                Assert.IsTrue(mocks.Mail.StoredMails.All(x => x.Description == "bulk filing"));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IMenuViewModel")));
                await viewModel.OnUnloaded();
            });
        }

        /// <summary>
        /// A draft filed with ShowAdditionalSteps off, then a send-and-file, then two downloads,
        /// all through one shared mocks instance.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void NewMail_DraftSendTemplateAndDownloadUseBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var draft = Samples.MailItem(true);
                var draftViewModel = new NewMailViewModel(mocks.Broker, mocks.State, mocks.Cases, mocks.Navigation, mocks.Recipients, mocks.Localization, mocks.Attachments, mocks.Mail, mocks.Environment, mocks.Settings)
                {
                    MailItem = draft,
                    SelectedCase = Samples.CaseInfo(1),
                    SelectedFolder = Samples.Folders().First(),
                    Description = "draft description",
                    ShowAdditionalSteps = false
                };
                // With additional steps off, the draft is expected to be stored as a mail file in
                // text format with IsDraft set.
                draftViewModel.FileAsDraftCommand.Execute();
                SpinUntil(() => mocks.Mail.StoredMailCount == 1);
                Assert.IsTrue(mocks.Mail.StoredMail.IsDraft);
                Assert.AreEqual(MailStoreMode.MailFile, mocks.Mail.StoredMail.MailStoreMode);
                Assert.AreEqual("draft description", mocks.Mail.StoredMail.Description);
                Assert.AreEqual(MailFormat.Text, mocks.Mail.StoredMail.MailFormat);

                var sent = Samples.MailItem(true);
                // DocumentId starts at zero here, and after the send it must be nonzero, so the
                // send path has to assign one.
                sent.DocumentId = 0;
                var sendViewModel = new NewMailViewModel(mocks.Broker, mocks.State, mocks.Cases, mocks.Navigation, mocks.Recipients, mocks.Localization, mocks.Attachments, mocks.Mail, mocks.Environment, mocks.Settings)
                {
                    MailItem = sent,
                    SelectedCase = Samples.CaseInfo(1),
                    SelectedFolder = Samples.Folders().First(),
                    Description = "send description",
                    ShowAdditionalSteps = false
                };
                sendViewModel.SendAndFileCommand.Execute();
                // The count is 2, not 1, because the draft step already stored one mail in these
                // shared mocks.
                SpinUntil(() => mocks.Mail.StoredMailCount == 2);
                Assert.IsTrue(sent.IsFilled);
                Assert.AreEqual(MailStoreMode.Document, sent.MailStoreMode);
                Assert.AreEqual("send description", sent.Description);
                Assert.AreNotEqual(0, sent.DocumentId);

                // A successful download is expected to leave the status at BeginDownload and
                // append attachment 44 to the sent mail's AttachmentsInfos.
                var download = new AttachmentViewModel
                {
                    Attachments = Samples.AttachmentInfo(44, "download-name", "txt", "doc", 10),
                    TokenSource = new CancellationTokenSource()
                };
                await sendViewModel.StarDownload(download, false, false, false);
                Assert.IsTrue(download.OkDownload);
                Assert.IsFalse(download.ShowError);
                Assert.AreEqual(AttachmentViewModel.StatusDownloadFile.BeginDownload, download.statusDownloadFile);
                Assert.IsTrue(sent.MailItemWrappedInfo.AttachmentsInfos.Any(x => x.ID == 44));

                // This call differs from the previous one only in its last boolean, and it is
                // still expected to append the attachment, here id 45.
                await sendViewModel.StarDownload(new AttachmentViewModel
                {
                    Attachments = Samples.AttachmentInfo(45, "server-pdf", "docx", "doc", 10),
                    TokenSource = new CancellationTokenSource()
                }, false, false, true);
                Assert.IsTrue(sent.MailItemWrappedInfo.AttachmentsInfos.Any(x => x.ID == 45));
            });
        }

        /// <summary>
        /// A draft and a send, both with ShowAdditionalSteps on, followed by a download that
        /// collides with an existing file and a download that fails.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void NewMail_AdditionalDraftSendAndDownloadBranchesUseBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var draft = Samples.MailItem(true);
                // The zero DocumentId is expected to become 1001 once the draft is filed.
                draft.DocumentId = 0;
                var draftViewModel = new NewMailViewModel(mocks.Broker, mocks.State, mocks.Cases, mocks.Navigation, mocks.Recipients, mocks.Localization, mocks.Attachments, mocks.Mail, mocks.Environment, mocks.Settings)
                {
                    MailItem = draft,
                    SelectedCase = Samples.CaseInfo(1),
                    SelectedFolder = Samples.Folders().First(),
                    Description = "new draft",
                    ShowAdditionalSteps = true
                };
                // The case is seeded before the command runs, for both view models that have
                // additional steps on.
                SeedNewMailCase(draftViewModel, mocks);
                draftViewModel.FileAsDraftCommand.Execute();
                SpinUntil(() => mocks.Mail.StoredMailCount == 1);
                Assert.AreEqual(MailStoreMode.Document, draft.MailStoreMode);
                Assert.IsTrue(draft.AdditionalInfo.ShowAdditionalSteps);
                Assert.AreEqual(1001, draft.DocumentId);

                var sent = Samples.MailItem(true);
                sent.DocumentId = 0;
                var sendViewModel = new NewMailViewModel(mocks.Broker, mocks.State, mocks.Cases, mocks.Navigation, mocks.Recipients, mocks.Localization, mocks.Attachments, mocks.Mail, mocks.Environment, mocks.Settings)
                {
                    MailItem = sent,
                    SelectedCase = Samples.CaseInfo(1),
                    SelectedFolder = Samples.Folders().First(),
                    Description = "new send",
                    ShowAdditionalSteps = true
                };
                SeedNewMailCase(sendViewModel, mocks);
                sendViewModel.SendAndFileCommand.Execute();
                SpinUntil(() => mocks.Mail.StoredMailCount == 2);
                Assert.IsTrue(sent.AdditionalInfo.ShowAdditionalSteps);
                // Samples.CaseInfo(1) builds a fresh object, so the comparison uses IDs, not
                // references.
                Assert.AreEqual(Samples.CaseInfo(1).ID, sent.AdditionalInfo.CaseDTO.ID);
                Assert.AreEqual(Samples.Folders().First().ID, sent.AdditionalInfo.FolderDTO.ID);

                // A file named duplicate-doc.docx is written into the temp attachments folder
                // first, so the download of attachment duplicate-doc with extension docx finds a
                // file already there.
                var tempDirectory = Path.Combine(Path.GetTempPath(), "attachments");
                Directory.CreateDirectory(tempDirectory);
                var duplicatePath = Path.Combine(tempDirectory, "duplicate-doc.docx");
                File.WriteAllText(duplicatePath, "existing");
                var localPdf = new AttachmentViewModel
                {
                    Attachments = Samples.AttachmentInfo(46, "duplicate-doc", "docx", "doc", 10),
                    TokenSource = new CancellationTokenSource()
                };
                // With the third flag set and a name that collides with an existing file, the
                // download is still expected to succeed and record id 46.
                await sendViewModel.StarDownload(localPdf, false, true, false);
                Assert.IsTrue(localPdf.OkDownload);
                Assert.IsTrue(sent.MailItemWrappedInfo.AttachmentsInfos.Any(x => x.ID == 46));
                // The pre-written file is removed so that later runs start from the same state.
                if (File.Exists(duplicatePath))
                {
                    File.Delete(duplicatePath);
                }

                // ThrowOnGet stays set on these mocks for every later get. The failure is expected
                // to show up as ShowError on the view model rather than as an exception out of
                // StarDownload, because the assertions after the await must run.
                mocks.Attachments.ThrowOnGet = true;
                var failedDownload = new AttachmentViewModel
                {
                    Attachments = Samples.AttachmentInfo(47, "failure", "txt", "doc", 10),
                    TokenSource = new CancellationTokenSource()
                };
                await sendViewModel.StarDownload(failedDownload, false, false, false);
                Assert.IsTrue(failedDownload.ShowError);
                Assert.IsFalse(failedDownload.OkDownload);
            });
        }
    }
}

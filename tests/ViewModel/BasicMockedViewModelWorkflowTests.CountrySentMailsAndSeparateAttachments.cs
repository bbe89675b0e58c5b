using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.ViewModel;

namespace AddIn_Test_Project.Tests.ViewModel
{
    /// <summary>
    /// The country button, the case of a mail sent and filed, the format of a mail sent after its
    /// draft was filed, and the description of a mail whose attachments are filed separately.
    /// </summary>
    public partial class BasicMockedViewModelWorkflowTests
    {
        /// <summary>
        /// With a country chosen, the country page leaves the shell's country button shown.
        /// </summary>
        [TestMethod]
        public void SelectionCountry_WithACountryChosen_LeavesTheCountryButtonShown()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var shell = new ShellViewModel(mocks.Broker, CultureInfo.InvariantCulture, mocks.Navigation, mocks.Localization, mocks.Environment, mocks.State, mocks.Login, mocks.TokenStore);
                shell.SetServiceSettings(mocks.Settings);
                var selection = new SelectionCountryViewModel(mocks.Broker, mocks.Localization, mocks.Settings, mocks.Navigation, mocks.Environment, new MockAddinApplication(mocks.Environment));

                await selection.OnDataLoaded();
                Assert.IsTrue(shell.IsSelectionCountry);
                shell.Dispose();
            });
        }

        /// <summary>
        /// A mail sent and filed, whose case is changed from its Menu, is filed into the case
        /// chosen, not written again as a new mail.
        /// </summary>
        [TestMethod]
        public void SearchCases_MailSentAndFiled_GoesOnToItsFiling()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                mocks.Navigation.CanGoBack = false;
                var mail = Samples.MailItem(newMail: true);
                mail.IsFilled = true;
                var search = new SearchCasesViewModel(mocks.Broker, mocks.Environment, mocks.Cases, mocks.State, mocks.Navigation, mocks.Localization, mocks.Environment, mocks.Attachments)
                {
                    MailItem = mail
                };

                await search.OnDataLoaded();
                search.SelectedCase = Samples.CaseInfo(1);
                Assert.IsFalse(search.IsNewMail);
                CollectionAssert.AreEqual(new[] { nameof(IFiledViewModel) + ":" + NavigationMode.Overwrite }, mocks.Navigation.Navigations);
            });
        }

        /// <summary>
        /// A mail sent after its draft was filed is filed as Outlook's message.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void NewMail_SentAfterItsDraftWasFiled_IsFiledAsAnOutlookMessage()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var mail = Samples.MailItem(true);
                var viewModel = new NewMailViewModel(mocks.Broker, mocks.State, mocks.Cases, mocks.Navigation, mocks.Recipients, mocks.Localization, mocks.Attachments, mocks.Mail, mocks.Environment, mocks.Settings)
                {
                    MailItem = mail,
                    SelectedCase = Samples.CaseInfo(1),
                    SelectedFolder = Samples.Folders().First()
                };

                viewModel.FileAsDraftCommand.Execute();
                SpinUntil(() => mocks.Mail.StoredMailCount == 1);
                viewModel.SendAndFileCommand.Execute();
                SpinUntil(() => mocks.Mail.StoredMailCount == 2);
                Assert.AreEqual(MailFormat.Msg, mail.MailFormat);
                await Task.CompletedTask;
            });
        }

        /// <summary>
        /// With attachments filed separately, the mail is filed with the description typed in its
        /// row.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void Filed_AttachmentsSeparately_FilesTheMailWithItsRowsDescription()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                mocks.Settings.SaveSettings(true, FiledViewModel.SaveAttachmentsSeparatelyKey);
                var viewModel = new FiledViewModel(mocks.Environment, mocks.Broker, mocks.Cases, mocks.Folders, mocks.Mail, mocks.State, mocks.Navigation, mocks.Localization, mocks.Settings, mocks.Broker)
                {
                    MailItem = Samples.MailItem()
                };
                AttachDispatcher(viewModel);
                await viewModel.OnDataLoaded();
                DrainDispatcher();

                viewModel.Boxes.Single().Children.Cast<FolderViewModel>().First().Description = "The signed lease";
                viewModel.SaveMailCommand.Execute();
                SpinUntil(() => mocks.Mail.StoredMailCount == 1);
                Assert.AreEqual("The signed lease", mocks.Mail.StoredMail.Description);
            });
        }
    }
}

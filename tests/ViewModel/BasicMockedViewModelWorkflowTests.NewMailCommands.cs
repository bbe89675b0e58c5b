/*
 * Drives a new-mail view model through its load lifecycle against mocked services. A sample mail
 * is seeded with stored user properties, and the test checks that case, document, description and
 * recipient state are restored from them after loading. It then runs the recipient, navigation and
 * attachment-selection commands and checks their visible effects before unloading. Loading must
 * run OnLoaded and then OnDataLoaded before any assertion, and OnUnloaded runs last.
 */
namespace AddIn_Test_Project.Tests.ViewModel
{
    using System;
    using System.Linq;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using TelroVo.Core.Outlook.Model;
    using TelroVo.Kleos.Outlook.ViewModel;
    using TelroVo.Kleos.Outlook.ViewModel.Helpers;

    public partial class BasicMockedViewModelWorkflowTests
    {
        [TestMethod]
        [TestCategory("Windows")]
        public void NewMail_UsesBasicPublicCommandsWithoutLoadingDispatcherHeavyData()
        {
            // The whole scenario, assertions included, runs inside the delegate passed to
            // RunOnSta.
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var mail = Samples.MailItem(withAttachment: true);
                // Values are stored as strings; the assertions below expect "1" to come back as
                // case ID 1 and "22" as DocumentId 22.
                mail.UserProperties.Add(Tuple.Create<string, object>("KleosCaseId", "1"));
                mail.UserProperties.Add(Tuple.Create<string, object>("KleosDocIds", "22"));
                mail.UserProperties.Add(Tuple.Create<string, object>("RecipientMail", "draft-recipient@example.invalid"));
                mail.UserProperties.Add(Tuple.Create<string, object>("Description", "draft description"));

                // MailItem is set in the initializer so the seeded properties are already present
                // when OnLoaded runs.
                var viewModel = new NewMailViewModel(
                    mocks.Broker,
                    mocks.State,
                    mocks.Cases,
                    mocks.Navigation,
                    mocks.Recipients,
                    mocks.Localization,
                    mocks.Attachments,
                    mocks.Mail,
                    mocks.Environment,
                    mocks.Settings)
                {
                    MailItem = mail
                };

                // Both loading steps are awaited in this order before anything is checked.
                await viewModel.OnLoaded();
                await viewModel.OnDataLoaded();

                Assert.IsFalse(viewModel.ImportAsDetached);
                Assert.IsTrue(viewModel.WatchSelectedTemplate);
                Assert.AreEqual(1, viewModel.SelectedCase.ID);
                Assert.AreEqual(22, viewModel.MailItem.DocumentId);
                Assert.AreEqual("draft description", viewModel.Description);
                Assert.IsTrue(viewModel.Recipients.Count > 0);
                Assert.IsTrue(viewModel.AllFlatRecipients.Count > 0);
                Assert.IsTrue(viewModel.Attachments.Any());
                Assert.IsTrue(viewModel.FilterAttachmentTypes.Any());
                Assert.IsTrue(viewModel.ShowRecentDocuments);
                Assert.IsTrue(viewModel.AllSelected);
                Assert.IsTrue(viewModel.VisibilityPopup);
                Assert.IsFalse(viewModel.ShowAdditionalSteps);

                viewModel.Description = "updated draft description";
                viewModel.ShowAdditionalSteps = true;
                Assert.AreEqual("updated draft description", viewModel.Description);
                Assert.IsTrue(viewModel.ShowAdditionalSteps);

                // Takes the first address of the first recipient that has an email; First throws
                // if there is none, which fails the test.
                var recipient = viewModel.AllFlatRecipients.Where(x => x.HasEmail).First().Emails.First();
                viewModel.AddRecipientTO_Command.Execute(recipient);
                viewModel.AddRecipientCC_Command.Execute(recipient);
                viewModel.AddRecipientBCC_Command.Execute(recipient);
                Assert.IsTrue(viewModel.MailItem.TO.Any());
                Assert.IsTrue(viewModel.MailItem.CC.Any());
                Assert.IsTrue(viewModel.MailItem.BCC.Any());
                // Checks that the stored RecipientMail value was restored into TO, apart from the
                // address just added.
                Assert.IsTrue(viewModel.MailItem.TO.Any(x => x.Email == "draft-recipient@example.invalid"));

                // Only the cases command is given an explicit null parameter. The navigation mock
                // records target names, matched here by substring; ShowChipFolderCommand has no
                // navigation check.
                viewModel.OpenCasesScenarionCommand.Execute(null);
                viewModel.OpenFoldersScenarionCommand.Execute();
                viewModel.ShowChipFolderCommand.Execute();
                viewModel.MailPatternCommand.Execute();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("ISearchCasesViewModel")));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("ISearchFoldersViewModel")));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IMailPatternViewModel")));

                // Turning AllSelected off is expected to empty Attachments, and turning it back on
                // to restore them.
                viewModel.AllSelected = false;
                Assert.IsFalse(viewModel.Attachments.Any());
                viewModel.AllSelected = true;
                Assert.IsTrue(viewModel.Attachments.Any());

                await viewModel.OnUnloaded();
            });
        }
    }
}

/*
 * Tests for the filing page, Menu, the template and next-steps wizards and a date question, each
 * on a fresh BasicMocks so no state carries from one test to the next. The filing tests follow one
 * order: set the mail or mails, attach the dispatcher, await OnDataLoaded, drain the dispatcher,
 * execute SaveMailCommand, then poll a mock's counter until the save has reached it. The Menu test
 * publishes broker events across OnUnloaded and Dispose to show when its subscriptions hold.
 * CountingStep is a minimal page that counts its OnDataLoaded calls, so the next-steps wizard can
 * be checked for loading each step it shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace AddIn_Test_Project.Tests.ViewModel
{
    /// <summary>
    /// The pages' jobs: attachments filed separately, several mails filed, what Menu
    /// hears while an activity page is open, the template chosen, the next steps, a date question.
    /// </summary>
    public partial class BasicMockedViewModelWorkflowTests
    {
        /// <summary>
        /// With attachments filed separately, the upload must use a file the save writes to disk,
        /// because the attachment starts with no Path.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void Filed_DetachedAttachmentIsUploadedFromTheFileSavedForIt()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                // The setting is written under its key as plain text, with true as its value.
                mocks.Settings.SaveSettings(true, "SaveAttachmentsSeparately");
                var mail = Samples.MailItem();
                var viewModel = new FiledViewModel(mocks.Environment, mocks.Broker, mocks.Cases, mocks.Folders, mocks.Mail, mocks.State, mocks.Navigation, mocks.Localization, mocks.Settings, mocks.Broker)
                {
                    MailItem = mail
                };
                // The dispatcher is attached before loading and drained after, so work the load
                // queues on it has run before the asserts and the save.
                AttachDispatcher(viewModel);
                await viewModel.OnDataLoaded();
                DrainDispatcher();
                // The attachment as the add-in lists it has no file yet.
                Assert.IsNull(mail.Attachments.Single().Path);

                viewModel.SaveMailCommand.Execute();
                // The test polls the mock's counter instead of asserting straight after Execute;
                // one document is expected for the sample mail's single attachment.
                SpinUntil(() => mocks.Mail.StoredDocumentCount == 1);

                // The wrapped mail saved the attachment to disk, and that file is what is uploaded.
                var path = mocks.Mail.StoredDocument.Path;
                Assert.IsNotNull(path);
                // A non-null Path is not enough: the file must exist on disk when the mock
                // receives it.
                Assert.IsTrue(File.Exists(path));
            });
        }

        /// <summary>
        /// No current mail, only a selection of two: the chosen case must still be shown, both
        /// mails filed into it, and Menu opened with the first of them.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void Filed_SeveralMailsWithNoCurrentMailAreFiledIntoTheChosenCase()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                // Several mails are selected in Outlook: there is no single current mail.
                mocks.Environment.UpdateMail(null);
                // The two samples are distinct instances, which lets the AreEquivalent and AreSame
                // checks below tell them apart.
                var mails = new[] { Samples.MailItem(), Samples.MailItem() };
                var viewModel = new FiledViewModel(mocks.Environment, mocks.Broker, mocks.Cases, mocks.Folders, mocks.Mail, mocks.State, mocks.Navigation, mocks.Localization, mocks.Settings, mocks.Broker)
                {
                    SelectedCase = Samples.CaseInfo(2),
                    MultipleMailItemSelected = mails
                };
                AttachDispatcher(viewModel);
                // Setting only MultipleMailItemSelected leaves MailItem null.
                Assert.IsNull(viewModel.MailItem);

                await viewModel.OnDataLoaded();
                DrainDispatcher();
                // Exactly one CaseViewModel is among the boxes, and its ID of 2 comes from
                // Samples.CaseInfo(2), so the chosen case is the one shown.
                Assert.AreEqual(2, viewModel.Boxes.OfType<CaseViewModel>().Single().ID);

                viewModel.SaveMailCommand.Execute();
                // One stored mail per selected mail: two.
                SpinUntil(() => mocks.Mail.StoredMailCount == 2);
                // AreEquivalent ignores order, so the mails may be stored in any sequence.
                CollectionAssert.AreEquivalent(mails, mocks.Mail.StoredMails);
                Assert.IsTrue(mails.All(x => x.CaseID == 2));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(IMenuViewModel))));
                // Menu receives the first selected mail as its MailItem parameter.
                Assert.AreSame(mails[0], mocks.Navigation.Parameters[nameof(IMenuViewModel)][nameof(IViewModel.MailItem)]);
            });
        }

        /// <summary>
        /// A case reported as already holding the mail makes the load alone open Menu with the
        /// follow-up button enabled.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void Filed_MailFoundAlreadyFiledOpensMenuWithTheFollowUpButton()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                // The only case the mock returns is flagged as already holding the mail, under
                // document id 888.
                var saved = Samples.CaseInfo(8);
                saved.IsMailAlreadySaved = true;
                saved.DocumentIdMailSaved = 888;
                mocks.Cases.Cases = new[] { saved };
                var viewModel = new FiledViewModel(mocks.Environment, mocks.Broker, mocks.Cases, mocks.Folders, mocks.Mail, mocks.State, mocks.Navigation, mocks.Localization, mocks.Settings, mocks.Broker)
                {
                    MailItem = Samples.MailItem()
                };

                // No dispatcher, no save: the navigation to Menu must come from OnDataLoaded
                // itself.
                await viewModel.OnDataLoaded();

                Assert.AreEqual(true, mocks.Navigation.Parameters[nameof(IMenuViewModel)]["EnableFollowUpButton"]);
            });
        }

        /// <summary>
        /// The mail's own ShowAdditionalSteps is false, so a true IsAutomaticallyNextStep passed to
        /// Menu can only come from the setting.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void Filed_ReceivedMailOpensTheNextStepsFromTheShowAdditionalStepsSetting()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                mocks.Settings.SaveSettings(true, "ShowAdditionalSteps");
                var mail = Samples.MailItem();
                Assert.IsFalse(mail.AdditionalInfo.ShowAdditionalSteps);
                var viewModel = new FiledViewModel(mocks.Environment, mocks.Broker, mocks.Cases, mocks.Folders, mocks.Mail, mocks.State, mocks.Navigation, mocks.Localization, mocks.Settings, mocks.Broker)
                {
                    MailItem = mail
                };
                AttachDispatcher(viewModel);
                await viewModel.OnDataLoaded();
                DrainDispatcher();

                viewModel.SaveMailCommand.Execute();
                // Polls until Menu's parameters have been recorded, which happens only after the
                // save.
                SpinUntil(() => mocks.Navigation.Parameters.ContainsKey(nameof(IMenuViewModel)));

                Assert.AreEqual(true, mocks.Navigation.Parameters[nameof(IMenuViewModel)]["IsAutomaticallyNextStep"]);
            });
        }

        /// <summary>
        /// Menu keeps its broker subscriptions while unloaded for an activity page, and drops them
        /// only on Dispose.
        /// </summary>
        [TestMethod]
        public void Menu_HearsWhatIsCreatedWhileAnActivityPageIsShown()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                // The nulls fill services this test never reaches.
                var menu = new MenuViewModel(mocks.Broker, mocks.State, mocks.Navigation, mocks.Localization, mocks.Folders, mocks.Environment, mocks.Options, mocks.Timesheets, null, null, null, mocks.FollowUps, null)
                {
                    MailItem = Samples.MailItem(),
                    EnableFollowUpButton = true
                };
                await menu.OnLoaded();
                await menu.OnDataLoaded();
                // After the load, EnableFollowUpButtonFinal follows the EnableFollowUpButton set
                // in the initializer.
                Assert.IsTrue(menu.EnableFollowUpButtonFinal);

                // Opening an activity page unloads Menu; the page publishes what it made there.
                menu.AddFollowUpCommand.Execute();
                await menu.OnUnloaded();
                // Both events are published after OnUnloaded; the asserts below show Menu still
                // handled them.
                mocks.Broker.Publish<FollowUpCreatedEvent, FollowUpCreatedEventArgs>(new FollowUpCreatedEventArgs { CreationTime = DateTime.Today });
                mocks.Broker.Publish<AppointmentCreatedEvent, AppointmentCreatedEventArgs>(new AppointmentCreatedEventArgs { CreationTime = DateTime.Today });

                // A created follow-up turns the button off; the appointment sets its own flag, the
                // general flag and the creation date.
                Assert.IsFalse(menu.EnableFollowUpButtonFinal);
                Assert.IsTrue(menu.IsEntityCreatedAppointment);
                Assert.IsTrue(menu.IsEntityCreated);
                Assert.AreEqual(DateTime.Today, menu.EntityCreationDate);

                // Once disposed, it hears nothing more.
                menu.Dispose();
                // Published after Dispose, this event leaves IsEntityCreatedTask false.
                mocks.Broker.Publish<TaskCreatedEvent, TaskCreatedEventArgs>(new TaskCreatedEventArgs());
                Assert.IsFalse(menu.IsEntityCreatedTask);
            });
        }

        [TestMethod]
        public void MailPattern_GoesBackBeforeItPublishesTheChosenTemplate()
        {
            var mocks = new BasicMocks();
            // NewMail's handler of the event opens the template wizard: it must come after the
            // way back to NewMail, or the way back leaves the wizard.
            mocks.Broker.Subscribe<SelectedTemplateEvent, TemplateInfo>(template => mocks.Navigation.Navigations.Add("Wizard"));
            // The subscriber above writes to the same list the navigation mock fills, so the list
            // records the order of the two steps.
            var pattern = new MailPatternViewModel(mocks.Broker, mocks.MailPatterns, mocks.State, mocks.Navigation, mocks.Localization, mocks.Environment);

            // Setting SelectedTemplate alone triggers both steps, with no wait in between.
            pattern.SelectedTemplate = Samples.TemplateInfo(1, "Invoice template");

            // "Back" first, then "Wizard": the reverse order would fail the check.
            CollectionAssert.AreEqual(new[] { "Back", "Wizard" }, mocks.Navigation.Navigations);
        }

        [TestMethod]
        public void WizardNextSteps_LoadsTheDataOfEachStepItShows()
        {
            var mocks = new BasicMocks();
            var first = new CountingStep(mocks);
            var second = new CountingStep(mocks);
            // Setting ViewModels in the initializer makes the first step current and loads its
            // data at once.
            var wizard = new WizardNextStepsViewModel(mocks.Broker, mocks.Localization, mocks.Navigation, mocks.Environment)
            {
                NumberOfSteps = 2,
                ViewModels = new List<IViewModel> { first, second }
            };

            Assert.AreSame(first, wizard.CurrentViewModel);
            Assert.AreEqual(1, first.DataLoadedCount);
            // The second step is not loaded before it is shown.
            Assert.AreEqual(0, second.DataLoadedCount);

            // Skip moves to the second step and loads it exactly once.
            wizard.SkipCommand.Execute();
            Assert.AreSame(second, wizard.CurrentViewModel);
            Assert.AreEqual(1, second.DataLoadedCount);
        }

        [TestMethod]
        public void RequestInfo_DateQuestionLeftEmptyAnswersTheDayShown()
        {
            // An empty answer to a DATE question.
            var date = new RequestInfoViewModel(new TemplateRequestInfo { Question = "When?", Answer = string.Empty, InputType = InputType.DATE }, "error");

            // The date picker shows today for an empty answer: today is the answer sent.
            var today = DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            Assert.AreEqual(today, date.Answer);
            // The inner TemplateRequestInfo carries the same answer, so the date shown is what is
            // sent.
            Assert.AreEqual(today, date.GetInnerObject().Answer);

            // A date given is kept.
            var given = new RequestInfoViewModel(new TemplateRequestInfo { Answer = "20240506", InputType = InputType.DATE }, "error");
            Assert.AreEqual("20240506", given.GetInnerObject().Answer);
        }

        /// <summary>
        /// A step of the wizard that counts the loads of its data.
        /// </summary>
        private sealed class CountingStep : PageViewModelBase
        {
            /// <summary>
            /// Passes the mocks' broker, navigation, localization and environment to the base page.
            /// </summary>
            public CountingStep(BasicMocks mocks)
                : base(mocks.Broker, mocks.Navigation, mocks.Localization, mocks.Environment)
            {
            }

            public int DataLoadedCount { get; private set; }

            public override Task OnDataLoaded()
            {
                // Counts before delegating, so the base page's own loading still runs.
                DataLoadedCount++;
                return base.OnDataLoaded();
            }
        }
    }
}

/*
 * Three MSTest cases drive the shell, choice-scenario and menu view models against the shared
 * BasicMocks fakes, each inside RunOnSta. Each test builds its view model from one BasicMocks
 * instance, changes mock state or publishes broker events, and then checks view-model properties
 * or the navigation log. That log records one string per navigation, and assertions match entries
 * by interface name. Events published through mocks.Broker are checked on the very next line, so
 * the tests rely on handlers running before Publish returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Localizations;
using TelroVo.Kleos.Outlook.Model;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.Appointment;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.Task;

namespace AddIn_Test_Project.Tests.ViewModel
{
    public partial class BasicMockedViewModelWorkflowTests
    {
        /// <summary>
        /// Covers the shell's login-derived properties, busy flag, broker-driven state changes,
        /// mail forwarding, navigation commands and logout in one pass.
        /// </summary>
        [TestMethod]
        public void Shell_UsesBasicMocksForStatusEventsAndNavigation()
        {
            // The body is async but is handed to RunOnSta, so the view models are built and used
            // on the thread that helper supplies.
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var changedMail = new List<MailItemInfo>();
                var multipleMail = new List<MailItemInfo[]>();
                // These lists capture what the shell later republishes, so the forwarding checks
                // can count calls and compare references.
                mocks.Broker.Subscribe<MailItemChangedEvent, MailItemInfo>(changedMail.Add);
                mocks.Broker.Subscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(multipleMail.Add);
                // The token is stored before the shell is constructed because the assertions just
                // after construction expect a logged-in user.
                mocks.TokenStore.StoreToken<object>(new object(), "tester@lawfirm.example");

                var shell = new ShellViewModel(mocks.Broker, CultureInfo.InvariantCulture, mocks.Navigation, mocks.Localization, mocks.Environment, mocks.State, mocks.Login, mocks.TokenStore);
                // Service settings are set only after construction, and the shell's status
                // assertions follow this call.
                shell.SetServiceSettings(mocks.Settings);

                Assert.IsTrue(shell.IsLogged);
                Assert.IsFalse(shell.IsNotLogged);
                Assert.AreEqual("tester", shell.UserName);
                Assert.AreEqual("site.example", shell.Lawfirm);
                Assert.AreEqual("it", shell.CountryCode);
                Assert.IsTrue(shell.SeeTutorialEnabled);
                Assert.AreEqual("Sign in to ", shell.OperationWaitMessage);
                Assert.AreEqual("Just a moment...", shell.WaitMessage);

                // Both directions are toggled to show that SetIsBusy drives IsBusy and does not
                // only ever set it to true.
                shell.SetIsBusy(true);
                Assert.IsTrue(shell.IsBusy);
                shell.SetIsBusy(false);
                Assert.IsFalse(shell.IsBusy);

                mocks.Broker.Publish<SeeTutorialEvent, SeeTutorialEventArgs>(new SeeTutorialEventArgs { Enabled = false });
                Assert.IsFalse(shell.SeeTutorialEnabled);

                mocks.Broker.Publish<ChoiceCountryEvent, ChoiceCountryEventArgs>(new ChoiceCountryEventArgs { Visibility = true, CountryCode = "fr" });
                Assert.IsTrue(shell.IsSelectionCountry);
                Assert.AreEqual("fr", shell.CountryCode);

                // An Error status payload is expected to raise IsOnError and ShowDetails and copy
                // its first argument into ErrorMessage; the discard command then clears the error
                // state.
                mocks.Broker.Publish<MessageEvent, MessageEVentPayload>(new MessageEVentPayload("boom", "trace", Status.Error));
                Assert.IsTrue(shell.IsOnError);
                Assert.IsTrue(shell.ShowDetails);
                Assert.AreEqual("boom", shell.ErrorMessage);
                shell.DiscardErrorCommand.Execute(null);
                Assert.IsFalse(shell.IsOnError);

                var mail = Samples.MailItem();
                // Only a single notify call of each kind is made, so exactly one entry per list
                // shows the shell republishes once. The changed item should be the same reference,
                // and the multiple-selection array should keep both items.
                shell.NotifyMailItemChanged(mail);
                shell.NotifyMultipleMailItemSelected(new[] { Samples.MailItem(), Samples.MailItem() });
                Assert.AreEqual(1, changedMail.Count);
                Assert.AreSame(mail, changedMail[0]);
                Assert.AreEqual(1, multipleMail.Count);
                Assert.AreEqual(2, multipleMail[0].Length);

                // Navigations accumulate across all five calls. The Any checks below therefore
                // prove only that each target was reached at some point, not the order.
                shell.NavigateToCourtesyView();
                shell.NavigateToCourtesyView(CourtesyStatus.Verification);
                shell.NavigateToStart(NavigationMode.New);
                shell.SeeTutorialCommand.Execute();
                shell.ChangeCountryCommand.Execute();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(ICourtesyViewModel))));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(IChoiceScenarioViewModel))));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(ITutorialViewModel))));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(ISelectionCountryViewModel))));

                shell.LogoutCommand.Execute();
                // Logout is not awaited, so the test polls until the environment reports NotLogged
                // and only then disposes the shell.
                SpinUntil(() => mocks.Environment.UserOpStatus == UserStatus.NotLogged);
                shell.Dispose();
                await Task.CompletedTask;
            });
        }

        /// <summary>
        /// The assertions run in order against one ChoiceScenarioViewModel whose mock settings and
        /// environment carry over between steps. Each step depends on the state the steps before it
        /// left behind.
        /// </summary>
        [TestMethod]
        public void ChoiceScenario_RoutesSimpleStatesWithBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                // mocks.Environment is passed twice, filling two separate constructor parameters.
                var choice = new ChoiceScenarioViewModel(mocks.Broker, mocks.Environment, mocks.Settings, mocks.Navigation, mocks.State, mocks.Login, mocks.Localization, mocks.Environment);

                // First case: no user info and a default installation date. The test expects the
                // tutorial route.
                mocks.Environment.ResetUserInfo();
                mocks.Settings.SaveSettings(default(DateTime), "InstallationDate");
                choice.MailItem = Samples.MailItem();
                await choice.OnDataLoaded();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(ITutorialViewModel))));

                // Clearing the log before each step makes every Any check see only the navigations
                // of the latest OnDataLoaded call.
                mocks.Navigation.Navigations.Clear();
                // With the installation date set to today but still no user info, the route is
                // expected to move from tutorial to login.
                mocks.Settings.SaveSettings(DateTime.Today, "InstallationDate");
                await choice.OnDataLoaded();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(ILoginViewModel))));

                mocks.Navigation.Navigations.Clear();
                // A user who is logged in but lacks document authorization is expected to reach
                // the authorization view.
                var notAuthorized = Samples.LoginState();
                notAuthorized.HasAuthorizionForDocuments = false;
                mocks.Environment.SetUserInfo(notAuthorized);
                mocks.TokenStore.StoreToken<object>(new object(), "tester@lawfirm.example");
                await choice.OnDataLoaded();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(IAuthorizationViewModel))));

                // An empty country code with a fully authorized user and an ordinary mail leads to
                // the filed view. The test also expects the choice model to write "it" back to
                // settings in place of the empty value.
                mocks.Navigation.Navigations.Clear();
                mocks.Settings.SaveSettings(string.Empty, "CountryCode");
                mocks.Environment.SetUserInfo(Samples.LoginState());
                mocks.TokenStore.StoreToken<object>(new object(), "tester@lawfirm.example");
                choice.MailItem = Samples.MailItem();
                await choice.OnDataLoaded();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(IFiledViewModel))));
                Assert.AreEqual("it", mocks.Settings.GetSettings("CountryCode"));

                mocks.Navigation.Navigations.Clear();
                // A new mail carrying the three Kleos user properties is expected to route to the
                // new-mail view.
                var newMail = Samples.MailItem(newMail: true);
                newMail.UserProperties.Add(Tuple.Create("KleosUserId", (object)"7"));
                newMail.UserProperties.Add(Tuple.Create("KleosLawfirm", (object)"lawfirm.example"));
                newMail.UserProperties.Add(Tuple.Create("KleosCaseId", (object)"1"));
                choice.MailItem = newMail;
                await choice.OnDataLoaded();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(INewMailViewModel))));

                mocks.Navigation.Navigations.Clear();
                // The same new-mail shape with IsFilled set is expected to route to the filed
                // variant instead.
                var filedNewMail = Samples.MailItem(newMail: true);
                filedNewMail.IsFilled = true;
                choice.MailItem = filedNewMail;
                await choice.OnDataLoaded();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(INewMailFiledViewModel))));
            });
        }

        /// <summary>
        /// Covers menu loading, the sub-view commands, and how the menu reacts to entity-created,
        /// multiple-entity and multi-selection events.
        /// </summary>
        [TestMethod]
        public void Menu_NavigatesAndTracksEntityEventsWithBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var bookActivity = new BookActivityViewModel(mocks.Broker, mocks.State, mocks.Navigation, mocks.Localization, mocks.Timesheets, mocks.Activities, mocks.Options, mocks.Environment, mocks.Cases);
                // Task and appointment view models are built separately and passed into the menu
                // with the book-activity model.
                var task = new TaskViewModel(mocks.Broker, mocks.Localization, mocks.Navigation, mocks.Environment, mocks.Activities, null);
                var appointment = new AppointmentViewModel(mocks.Broker, mocks.Localization, mocks.Navigation, mocks.Environment, mocks.Activities, null);
                var menu = new MenuViewModel(mocks.Broker, mocks.State, mocks.Navigation, mocks.Localization, mocks.Folders, mocks.Environment, mocks.Options, mocks.Timesheets, bookActivity, task, appointment, mocks.FollowUps, null)
                {
                    MailItem = Samples.MailItem(),
                    EnableFollowUpButton = true,
                    IsAutomaticallyNextStep = true
                };
                // Attached before OnLoaded, since the following lifecycle calls run with this
                // dispatcher in place.
                AttachDispatcher(menu);

                // Loading is expected to enable the final follow-up button, fill CaseFullName from
                // the sample case, and navigate on to next steps because IsAutomaticallyNextStep
                // is set.
                await menu.OnLoaded();
                await menu.OnDataLoaded();

                Assert.IsTrue(menu.EnableFollowUpButtonFinal);
                Assert.IsTrue(menu.CaseFullName.Contains("REF1"));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(IWizardNextStepsViewModel))));

                // The back command is expected to lead to case search, as the last assertion in
                // this group shows.
                menu.BookActivityCommand.Execute();
                menu.AddAppointmentCommand.Execute();
                menu.NewTaskCommand.Execute();
                menu.AddFollowUpCommand.Execute();
                menu.NavigateBackCommand.Execute();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(IBookActivityViewModel))));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(IAppointmentViewModel))));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(ITaskViewModel))));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(IFollowUpViewModel))));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(ISearchCasesViewModel))));

                // One appointment-created event sets IsEntityCreated and copies its creation time
                // into EntityCreationDate.
                mocks.Broker.Publish<AppointmentCreatedEvent, AppointmentCreatedEventArgs>(new AppointmentCreatedEventArgs { CreationTime = new DateTime(2024, 1, 2) });
                Assert.IsTrue(menu.IsEntityCreated);
                Assert.AreEqual(new DateTime(2024, 1, 2), menu.EntityCreationDate);

                // Each creation event overwrites EntityCreationDate, so after this series it holds
                // the follow-up event's time. By then the test expects the final follow-up button
                // to be turned off.
                mocks.Broker.Publish<TaskCreatedEvent, TaskCreatedEventArgs>(new TaskCreatedEventArgs { CreationTime = new DateTime(2024, 1, 3) });
                mocks.Broker.Publish<ActivityBookedEvent, ActivityBookedEventArgs>(new ActivityBookedEventArgs { CreationTime = new DateTime(2024, 1, 4) });
                mocks.Broker.Publish<FollowUpCreatedEvent, FollowUpCreatedEventArgs>(new FollowUpCreatedEventArgs { CreationTime = new DateTime(2024, 1, 5) });
                Assert.IsFalse(menu.EnableFollowUpButtonFinal);
                Assert.AreEqual(new DateTime(2024, 1, 5), menu.EntityCreationDate);

                // SavedEntity keys are the view-model type names. Each true value is expected to
                // set the matching IsEntityCreated flag and turn on MultipleEntity.
                mocks.Broker.Publish<MultipleEntityEvent, MultipleEntityEventArgs>(new MultipleEntityEventArgs
                {
                    SavedEntity = new Dictionary<string, bool>
                    {
                        { nameof(AppointmentViewModel), true },
                        { nameof(TaskViewModel), true },
                        { nameof(BookActivityViewModel), true }
                    }
                });
                Assert.IsTrue(menu.MultipleEntity);
                Assert.IsTrue(menu.IsEntityCreatedAppointment);
                Assert.IsTrue(menu.IsEntityCreatedTask);
                Assert.IsTrue(menu.IsEntityCreatedActivity);

                // The menu keeps the published selection array, so its length matches the two
                // sample items.
                mocks.Broker.Publish<MultipleMailItemSelectedEvent, MailItemInfo[]>(new[] { Samples.MailItem(), Samples.MailItem() });
                Assert.AreEqual(2, menu.MultipleMailItemSelected.Length);

                // Unloading ends the test's use of the menu after every event has been checked.
                await menu.OnUnloaded();
            });
        }
    }
}

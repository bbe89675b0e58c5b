/*
 * Drives folder search, case search, the four save paths (activity, appointment, task and
 * follow-up), and login with authorization against one set of mock services per test. Each test
 * builds a new BasicMocks, constructs the view models with its services, calls AttachDispatcher,
 * then runs OnLoaded (and usually OnDataLoaded) before setting properties or executing commands.
 * Assertions check both view-model state and what the mocks recorded. Broker subscriptions gather
 * published events into lists. Commands that finish later are waited on with SpinUntil over values
 * set by the mocks or by the view model's Action callback.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.Linq;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.Appointment;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.Follow_up;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.Task;

namespace AddIn_Test_Project.Tests.ViewModel
{
    [TestClass]
    public partial class BasicMockedViewModelWorkflowTests
    {
        /// <summary>
        /// Covers loading folders, narrowing them by search key, creating a folder, navigating back
        /// with a selection, and clearing the list on unload.
        /// </summary>
        [TestMethod]
        public void SearchFolders_LoadsFiltersCreatesAndNavigatesWithBasicMocks()
        {
            // The whole test body is an async lambda handed to RunOnSta, so every await below runs
            // inside it.
            RunOnSta(async () =>
            {
                BasicMocks mocks = new BasicMocks();
                List<SelectedFilterFolderEventArgs> selectedFolders = new List<SelectedFilterFolderEventArgs>();
                // The subscription is made before the view model exists so that the event
                // published by NavigateToFilingCommand is captured and can be counted.
                mocks.Broker.Subscribe<SelectedFilterFolderEvent, SelectedFilterFolderEventArgs>(selectedFolders.Add);

                SearchFoldersViewModel viewModel = new SearchFoldersViewModel(
                    mocks.Broker,
                    mocks.State,
                    mocks.Navigation,
                    mocks.Localization,
                    mocks.Folders,
                    mocks.Options,
                    mocks.Environment,
                    Samples.MailItem(false))
                {
                    CaseVM = Samples.CaseViewModel(),
                    IsFilterFolder = true
                };
                // AttachDispatcher is called before any lifecycle method, here and in every other
                // test.
                AttachDispatcher(viewModel);

                await viewModel.OnLoaded();
                await viewModel.OnDataLoaded();

                // In filter mode the mocks yield two folders, the first marked as default, and
                // creating a folder is not offered.
                Assert.AreEqual(2, viewModel.Folders.Count);
                Assert.IsFalse(viewModel.CanCreateNewFolder);
                Assert.IsTrue(viewModel.Folders.First().IsDefault);

                // Setting SearchKey narrows Folders without another load; the lower-case key
                // "child" still matches the folder named "Child".
                viewModel.SearchKey = "child";
                Assert.AreEqual(1, viewModel.Folders.Count);
                Assert.AreEqual("Child", viewModel.Folders.Single().Name);

                // Clearing the key and leaving filter mode, then reloading, sets up the state in
                // which CreateFolderCommand is run.
                viewModel.SearchKey = string.Empty;
                viewModel.IsFilterFolder = false;
                await viewModel.OnDataLoaded();

                viewModel.CreateFolderCommand.Execute();
                // The created folder shows up in Folders, giving three entries, while updating a
                // folder stays disabled.
                Assert.AreEqual(3, viewModel.Folders.Count);
                Assert.IsFalse(viewModel.CanUpdateFolder);

                // With the newly created last folder selected and filter mode back on, filing
                // navigation must go "Back" and publish exactly one selection event.
                viewModel.SelectedFolder = viewModel.Folders.Last();
                viewModel.IsFilterFolder = true;
                viewModel.NavigateToFilingCommand.Execute();
                CollectionAssert.Contains(mocks.Navigation.Navigations, "Back");
                Assert.AreEqual(1, selectedFolders.Count);

                // OnUnloaded empties Folders.
                await viewModel.OnUnloaded();
                Assert.AreEqual(0, viewModel.Folders.Count);
            });
        }

        /// <summary>
        /// Covers loading cases, publishing the chosen case, and keeping only some mails from a
        /// multiple-selection event.
        /// </summary>
        [TestMethod]
        public void SearchCases_LoadsCasesPublishesSelectionAndTracksMultipleMailWithBasicMocks()
        {
            RunOnSta(async () =>
            {
                BasicMocks mocks = new BasicMocks();
                List<CaseInfo> selectedCases = new List<CaseInfo>();
                // Each SelectedCaseEvent payload is appended, so the count shows how many times a
                // selection was published.
                mocks.Broker.Subscribe<SelectedCaseEvent, CaseInfo>(selectedCases.Add);

                SearchCasesViewModel viewModel = new SearchCasesViewModel(
                    mocks.Broker,
                    mocks.Environment,
                    mocks.Cases,
                    mocks.State,
                    mocks.Navigation,
                    mocks.Localization,
                    mocks.Environment,
                    mocks.Attachments)
                {
                    MailItem = Samples.MailItem(false)
                };
                AttachDispatcher(viewModel);

                await viewModel.OnLoaded();
                await viewModel.OnDataLoaded();

                // Two cases from the mocks mean the list is shown and neither the too-many nor the
                // none-found notice is visible.
                Assert.IsTrue(viewModel.ListCases);
                Assert.IsFalse(viewModel.VisibilityCasesExceeded);
                Assert.IsFalse(viewModel.VisibilityCasesNotFound);
                Assert.AreEqual(2, viewModel.Cases.Count());
                Assert.IsFalse(viewModel.IsNewMail);

                // Assigning SelectedCase alone both navigates "Back" and publishes the case, here
                // the one with ID 1.
                viewModel.SelectedCase = viewModel.Cases.First();
                CollectionAssert.Contains(mocks.Navigation.Navigations, "Back");
                Assert.AreEqual(1, selectedCases.Count);
                Assert.AreEqual(1, selectedCases[0].ID);

                // Of the two published mails, one built with false and one with true, the view
                // model keeps one, whose IsNewMail is false.
                mocks.Broker.Publish<MultipleMailItemSelectedEvent, MailItemInfo[]>(new[]
                {
                    Samples.MailItem(false),
                    Samples.MailItem(true)
                });

                Assert.AreEqual(1, viewModel.MultipleMailItemSelected.Length);
                Assert.IsFalse(viewModel.MultipleMailItemSelected.Single().IsNewMail);
                await viewModel.OnUnloaded();
            });
        }

        /// <summary>
        /// Saves an activity, an appointment, a task and a follow-up one after another, all against
        /// the same mocks.
        /// </summary>
        [TestMethod]
        public void ActivityAppointmentTaskAndFollowUp_SaveThroughBasicMocks()
        {
            RunOnSta(async () =>
            {
                BasicMocks mocks = new BasicMocks();
                // Nullable flags tell a callback that was never invoked (null) apart from one that
                // reported failure (false).
                bool? activitySaved = null;
                bool? appointmentSaved = null;
                bool? taskSaved = null;

                BookActivityViewModel bookActivity = new BookActivityViewModel(
                    mocks.Broker,
                    mocks.State,
                    mocks.Navigation,
                    mocks.Localization,
                    mocks.Timesheets,
                    mocks.Activities,
                    mocks.Options,
                    mocks.Environment,
                    mocks.Cases)
                {
                    MailItem = Samples.MailItem(false),
                    CaseID = 1,
                    Action = value => activitySaved = value
                };
                AttachDispatcher(bookActivity);

                await bookActivity.OnLoaded();
                await bookActivity.OnDataLoaded();
                bookActivity.Description = "Reviewed mail";
                bookActivity.SaveActivityCommand.Execute();
                // Saving finishes later, so the test waits until both the mock holds the saved
                // activity and the Action callback has fired.
                SpinUntil(() => mocks.Timesheets.SavedActivity != null && activitySaved.HasValue);

                Assert.AreEqual(true, activitySaved);
                // CaseID 1 set on the view model reaches the saved activity, and the office member
                // loaded during OnDataLoaded has ID 1.
                Assert.AreEqual(1, mocks.Timesheets.SavedActivity.CaseID);
                Assert.AreEqual(1, bookActivity.OfficeMember.ID);

                // The appointment view model gets null as its last constructor argument, as do the
                // task, follow-up and authorization view models.
                AppointmentViewModel appointment = new AppointmentViewModel(
                    mocks.Broker,
                    mocks.Localization,
                    mocks.Navigation,
                    mocks.Environment,
                    mocks.Activities,
                    null)
                {
                    MailItem = Samples.MailItem(false),
                    CaseID = 1,
                    Action = value => appointmentSaved = value
                };
                AttachDispatcher(appointment);

                await appointment.OnLoaded();
                await appointment.OnDataLoaded();
                appointment.SaveAppointmentCommand.Execute();
                SpinUntil(() => mocks.Activities.CreatedAppointment != null && appointmentSaved.HasValue);

                Assert.AreEqual(true, appointmentSaved);
                // The appointment name and its "Room A" location are not set by the test; they
                // come from the mocks.
                Assert.AreEqual("Import appointment", appointment.SelectedAppointment.Name);
                Assert.AreEqual("Room A", mocks.Activities.CreatedAppointment.Location);

                TaskViewModel task = new TaskViewModel(
                    mocks.Broker,
                    mocks.Localization,
                    mocks.Navigation,
                    mocks.Environment,
                    mocks.Activities,
                    null)
                {
                    MailItem = Samples.MailItem(false),
                    CaseID = 1,
                    Action = value => taskSaved = value
                };
                AttachDispatcher(task);

                await task.OnLoaded();
                // OnDataLoaded is skipped for the task, yet saving still picks task ID 3 and
                // attaches the single document ID 9.
                task.SaveTaskCommand.Execute();
                SpinUntil(() => mocks.Activities.CreatedTask != null && taskSaved.HasValue);

                Assert.AreEqual(true, taskSaved);
                Assert.AreEqual(3, task.SelectedTask.ID);
                Assert.AreEqual(9, mocks.Activities.CreatedTask.DocumentIDs.Single());

                // No Action callback is set here, so the wait below depends only on the mock
                // recording the follow-up.
                FollowUpViewModel followUp = new FollowUpViewModel(
                    mocks.Broker,
                    mocks.Localization,
                    mocks.Navigation,
                    mocks.Environment,
                    mocks.FollowUps,
                    mocks.Activities,
                    null)
                {
                    MailItem = Samples.MailItem(false),
                    Note = "Call client"
                };
                AttachDispatcher(followUp);
                await followUp.OnLoaded();
                // The follow-up is saved through a command named SaveAppointmentCommand.
                followUp.SaveAppointmentCommand.Execute();
                SpinUntil(() => mocks.FollowUps.SavedFollowUp != null);

                Assert.AreEqual("Call client", mocks.FollowUps.SavedFollowUp.Note);
                // The note typed into the view model and document ID 9 both reach the saved
                // follow-up.
                Assert.AreEqual(9, mocks.FollowUps.SavedFollowUp.DocumentId);
            });
        }

        /// <summary>
        /// Covers a login whose results land in environment, state and settings, followed by an
        /// authorization check on the same mocks.
        /// </summary>
        [TestMethod]
        public void LoginAndAuthorization_UseBasicMocksForStateAndTokenFlow()
        {
            RunOnSta(async () =>
            {
                BasicMocks mocks = new BasicMocks();
                LoginViewModel login = new LoginViewModel(
                    mocks.Broker,
                    mocks.Environment,
                    mocks.Settings,
                    mocks.State,
                    mocks.Login,
                    mocks.Navigation,
                    mocks.Localization,
                    mocks.TokenStore)
                {
                    Username = "Tester",
                    Lawfirm = "ExampleFirm",
                    Password = "Password",
                    IsCheck = true
                };
                AttachDispatcher(login);

                await login.OnLoaded();
                login.LoginCommand.Execute();

                // The username was entered as "Tester" but is expected back as "tester", so the
                // login flow stores it in lower case.
                SpinUntil(() => mocks.Environment.GetUserInfo().User.UserName == "tester");
                SpinUntil(() => mocks.State.ContainKey("LastUserNameLogged"));
                Assert.IsFalse(login.IsLoginError);
                // The cast to object makes AreEqual compare the settings value, which is expected
                // to be "it", as an object.
                Assert.AreEqual((object)"it", mocks.Settings.GetSettings("CountryCode"));
                Assert.IsTrue(mocks.State.ContainKey("LastUserNameLogged"));

                // The authorization view model reuses the mocks the login wrote to, so it starts
                // from the logged-in user.
                AuthorizationViewModel authorization = new AuthorizationViewModel(
                    mocks.Broker,
                    mocks.Localization,
                    mocks.Navigation,
                    mocks.Environment,
                    mocks.Login,
                    mocks.State,
                    null);
                AttachDispatcher(authorization);

                await authorization.OnLoaded();

                // Loading the authorization view model leaves the environment's user info marked
                // as authorized for documents.
                Assert.IsTrue(mocks.Environment.GetUserInfo().HasAuthorizionForDocuments);
                // Only the login view model is unloaded at the end.
                await login.OnUnloaded();
            });
        }
    }
}

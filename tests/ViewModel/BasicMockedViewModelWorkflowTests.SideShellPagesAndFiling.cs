/*
 * Drives the side shell and several single-page view models of the add-in through their main
 * flows, using one shared set of basic mocks per test. Each test subscribes to broker events or
 * reads the mocks' recorded navigations and stored settings or mail, then asserts on them after
 * the view model's commands or load steps. Navigation records are cleared between view models so
 * that later Any checks only see navigations from the step under test. The filing test loads a
 * detected case, picks a folder and waits for the asynchronous save to reach the mail mock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Interop;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Commons.Views;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.NewMail;

namespace AddIn_Test_Project.Tests.ViewModel
{
    public partial class BasicMockedViewModelWorkflowTests
    {
        /// <summary>
        /// Walks the side shell, country selection, tutorial, courtesy, new-mail-filed and
        /// old-version view models in sequence, reusing one mock set and one sample mail so state
        /// written by earlier steps is visible to later ones.
        /// </summary>
        [TestMethod]
        public void SideShellCourtesySelectionTutorialAndVersion_UseBasicMocksForSimpleFlows()
        {
            // RunOnSta runs the async body on a single-threaded apartment thread, which WPF
            // objects require.
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var changedMail = new List<MailItemInfo>();
                var multipleMail = new List<MailItemInfo[]>();
                var countryEvents = new List<ChoiceCountryEventArgs>();
                var tutorialEvents = new List<SeeTutorialEventArgs>();

                // Subscribing before any view model exists captures every publish, including those
                // raised during construction or loading.
                mocks.Broker.Subscribe<MailItemChangedEvent, MailItemInfo>(changedMail.Add);
                mocks.Broker.Subscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(multipleMail.Add);
                mocks.Broker.Subscribe<ChoiceCountryEvent, ChoiceCountryEventArgs>(countryEvents.Add);
                mocks.Broker.Subscribe<SeeTutorialEvent, SeeTutorialEventArgs>(tutorialEvents.Add);

                var sideShell = new SideShellViewModel(mocks.Broker, CultureInfo.InvariantCulture, mocks.Navigation, mocks.Localization, mocks.Environment, mocks.State);
                Assert.IsTrue(sideShell.IsLogged);
                Assert.IsFalse(sideShell.IsNotLogged);
                Assert.IsTrue(sideShell.IsAvailableNetwork);
                Assert.AreEqual("Resources/Kleos.Outlook.AddIn/Login_SignInTo/", sideShell.OperationWaitMessage);

                // Busy state follows the last BusyEvent payload, so true then false must toggle
                // IsBusy both ways.
                mocks.Broker.Publish<BusyEvent, bool>(true);
                Assert.IsTrue(sideShell.IsBusy);
                mocks.Broker.Publish<BusyEvent, bool>(false);
                Assert.IsFalse(sideShell.IsBusy);

                mocks.Broker.Publish<ChoiceCountryEvent, ChoiceCountryEventArgs>(new ChoiceCountryEventArgs { Visibility = true, CountryCode = "es" });
                Assert.IsTrue(sideShell.IsSelectionCountry);

                // An Error-status message raises the error flag and details, and
                // DiscardErrorCommand clears the error flag again.
                mocks.Broker.Publish<MessageEvent, MessageEVentPayload>(new MessageEVentPayload("side error", "side stack", Status.Error));
                Assert.IsTrue(sideShell.IsOnError);
                Assert.IsTrue(sideShell.ShowDetails);
                sideShell.DiscardErrorCommand.Execute(null);
                Assert.IsFalse(sideShell.IsOnError);

                var mail = Samples.MailItem(false);
                sideShell.NotifyMailItemChanged(mail);
                sideShell.NotifyMultipleMailItemSelected(new[] { Samples.MailItem(false), Samples.MailItem(false) });
                sideShell.NavigateToStart(NavigationMode.New);
                sideShell.NavigateToCourtesyView();
                sideShell.NavigateToViewModel<IChoiceScenarioViewModel>(mail);

                // Exactly one event each is expected, so the notify methods must publish once per
                // call.
                Assert.AreEqual(1, changedMail.Count);
                Assert.AreEqual(1, multipleMail.Count);
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IChoiceScenarioViewModel")));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("ICourtesyViewModel")));

                // Clearing here keeps the side shell's earlier navigations from satisfying the
                // checks for the selection view model.
                mocks.Navigation.Navigations.Clear();
                // An empty saved country code makes the selection page load with no chosen
                // country, which the check for a hidden country event relies on.
                mocks.Settings.SaveSettings(string.Empty, "CountryCode");
                var selection = new SelectionCountryViewModel(
                    mocks.Broker,
                    mocks.Localization,
                    mocks.Settings,
                    mocks.Navigation,
                    mocks.Environment,
                    new MockAddinApplication(mocks.Environment))
                {
                    MailItem = mail
                };
                await selection.OnDataLoaded();
                // Ten entries are expected from the mocked country data after OnDataLoaded.
                Assert.AreEqual(10, selection.DictionaryCountry.Count);
                Assert.IsTrue(countryEvents.Any(x => x.Visibility == false));
                // Setting SelectedCountry alone must persist the code, publish a visible country
                // event and navigate to login.
                selection.SelectedCountry = "fr";
                Assert.AreEqual("fr", mocks.Settings.GetSettings("CountryCode"));
                Assert.IsTrue(countryEvents.Any(x => x.Visibility && x.CountryCode == "fr"));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("ILoginViewModel")));

                mocks.Navigation.Navigations.Clear();
                var tutorial = new TutorialViewModel(mocks.Settings, mocks.Broker, mocks.Navigation, mocks.Localization, mocks.Environment)
                {
                    MailItem = mail
                };
                await tutorial.OnLoaded();
                Assert.AreEqual(EnumTutorial.Start, tutorial.EnumTutorial);
                // At the Start step CanStart is false; it only turns true once OK has advanced the
                // tutorial to FilingGeneral.
                Assert.IsFalse(tutorial.CanStart);
                // Loading the tutorial disables tutorial access through the event. Unloading it at
                // the end of these steps enables access again.
                Assert.IsTrue(tutorialEvents.Any(x => x.Enabled == false));
                // Each OK advances one step: Start to Filing, Filing to FilingGeneral, and from
                // FilingGeneral the recorded navigation is Back.
                tutorial.OkCommand.Execute();
                Assert.AreEqual(EnumTutorial.Filing, tutorial.EnumTutorial);
                Assert.AreEqual("Filing", tutorial.Title);
                tutorial.OkCommand.Execute();
                Assert.AreEqual(EnumTutorial.FilingGeneral, tutorial.EnumTutorial);
                Assert.IsTrue(tutorial.CanStart);
                tutorial.OkCommand.Execute();
                Assert.IsTrue(mocks.Navigation.Navigations.Contains("Back"));

                mocks.Navigation.Navigations.Clear();
                // With user info reset and a default installation date, OK on FilingGeneral is
                // expected to go to the choice scenario instead of Back and to store a new
                // installation date.
                mocks.Environment.ResetUserInfo();
                mocks.Settings.SaveSettings(default(DateTime), "InstallationDate");
                tutorial.EnumTutorial = EnumTutorial.FilingGeneral;
                tutorial.OkCommand.Execute();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IChoiceScenarioViewModel")));
                Assert.AreNotEqual(default(DateTime), mocks.Settings.GetSettings("InstallationDate"));

                // Unloading must publish an Enabled tutorial event, undoing the disable seen on
                // load.
                await tutorial.OnUnloaded();
                Assert.IsTrue(tutorialEvents.Any(x => x.Enabled));

                mocks.Navigation.Navigations.Clear();
                // The final constructor argument is passed as null; the steps below use only the
                // broker, state, navigation and localization mocks.
                var courtesy = new CourtesyViewModel(
                    mocks.Broker,
                    mocks.State,
                    mocks.Navigation,
                    mocks.Localization,
                    mocks.Folders,
                    mocks.Environment,
                    null)
                {
                    MailItem = mail
                };
                // Before any status is set, the localized status is expected to be the
                // select-valid-item text as the mocked localization returns it.
                Assert.AreEqual("Resources/Kleos.Outlook.AddIn/SelectValidItem/", courtesy.LocalizedCourtesyStatus);
                courtesy.Status = CourtesyStatus.DRAFT_MAIL;
                Assert.AreEqual("Resources/Kleos.Outlook.AddIn/KeyOutlookAddinMultipleDraftNotAllowed/", courtesy.LocalizedCourtesyStatus);
                await courtesy.OnLoaded();
                // Published between OnLoaded and OnUnloaded, the two-mail selection is expected to
                // be stored on the view model and to lead to the case search navigation.
                mocks.Broker.Publish<MultipleMailItemSelectedEvent, MailItemInfo[]>(new[] { Samples.MailItem(false), Samples.MailItem(false) });
                Assert.AreEqual(2, courtesy.MultipleMailItemSelected.Length);
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("ISearchCasesViewModel")));
                await courtesy.OnUnloaded();

                var filed = new NewMailFiledViewModel(mocks.Broker, mocks.Localization, mocks.Navigation, mocks.Environment, new MockWindowService(), null)
                {
                    MailItem = Samples.MailItem(false)
                };
                // Twelve lines of 160 characters give about 1,900 characters plus line breaks,
                // long enough that the handler is expected to shorten the body and insert the
                // [...] marker.
                var shortened = filed.BodyHandler(string.Join(System.Environment.NewLine, Enumerable.Repeat(new string('a', 160), 12)));
                Assert.IsTrue(shortened.Contains("[...]"));
                // A single 1,001-character line must keep at least 1,000 characters after
                // handling.
                Assert.IsTrue(filed.BodyHandler(new string('b', 1001)).Length >= 1000);

                mocks.State.save("WK", "LastLawFirmLogged");
                // The plain download link is saved empty while the server link is set; the test
                // expects LinkDownload to stay empty.
                mocks.Settings.SaveSettings(string.Empty, "KleosForOutlookLinkDownload");
                mocks.Settings.SaveSettings("https://server.example/download", "KleosForOutlookLinkServerDownload");
                var oldVersion = new OldVersionViewModel(mocks.Broker, mocks.State, mocks.Localization, mocks.Navigation, mocks.Environment, mocks.Settings)
                {
                    MailItem = mail,
                    NewVersion = "9.9"
                };
                await oldVersion.OnDataLoaded();
                Assert.AreEqual(string.Empty, oldVersion.LinkDownload);
                // The NewVersion value set on the object must appear in the composed message.
                Assert.IsTrue(oldVersion.NewVersionMsg.Contains("9.9"));
                Assert.IsTrue(oldVersion.ButtonOkVisibility);
                Assert.IsFalse(oldVersion.PrepareEmailVisibility);
                // Cancel, OK and prepare-mail run in turn; at least one of them must navigate to
                // login.
                oldVersion.CancelCommand.Execute();
                oldVersion.OkCommand.Execute();
                oldVersion.PrepareMailCommand.Execute();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("ILoginViewModel")));
            });
        }

        /// <summary>
        /// Runs a full filing pass: load a detected case, open the folder chooser, receive a folder
        /// choice through the broker, then save and check what reached the mail mock.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void Filed_LoadsDetectedCaseChangesFolderAndSavesMailWithBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var viewModel = new FiledViewModel(
                    mocks.Environment,
                    mocks.Broker,
                    mocks.Cases,
                    mocks.Folders,
                    mocks.Mail,
                    mocks.State,
                    mocks.Navigation,
                    mocks.Localization,
                    mocks.Settings,
                    mocks.Broker)
                {
                    MailItem = Samples.MailItem(false)
                };
                // Attaching the dispatcher lets the view model queue UI work that DrainDispatcher
                // processes after both load steps, before anything is asserted.
                AttachDispatcher(viewModel);

                await viewModel.OnLoaded();
                await viewModel.OnDataLoaded();
                DrainDispatcher();

                Assert.IsTrue(viewModel.HasAttachments);
                // The case detected first is loaded as the one box.
                Assert.AreEqual(1, viewModel.Boxes.Count);
                Assert.AreEqual(Visibility.Visible, viewModel.DescriptionBoxVisibility);

                var caseViewModel = (CaseViewModel)viewModel.Boxes.Single();
                var selectedFolder = caseViewModel.Children.Cast<FolderViewModel>().First();
                viewModel.Description = "filed with basic mocks";
                // Opening the folder scenario with the first child folder is what records the
                // folder search navigation checked later.
                viewModel.OpenFoldersScenarionCommand.Execute(selectedFolder);
                // The folder chosen through this event, the last sample folder, is the one the
                // save is expected to use, so the stored folder ID is 20 rather than the first
                // child's.
                mocks.Broker.Publish<SelectedFolderEvent, FolderViewModel>(new FolderViewModel(Samples.Folders().Last(), caseViewModel, false, mocks.Localization));
                viewModel.SaveMailCommand.Execute();
                // The save completes asynchronously, so the test spins until the mail mock reports
                // one stored mail before reading it.
                SpinUntil(() => mocks.Mail.StoredMailCount == 1);

                Assert.AreEqual("filed with basic mocks", mocks.Mail.StoredMail.Description);
                // Case ID 1 comes from the detected case loaded as the single box.
                Assert.AreEqual(1, mocks.Mail.StoredMail.CaseID);
                Assert.AreEqual(20, mocks.Mail.StoredMail.FolderID);
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("ISearchFoldersViewModel")));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IMenuViewModel")));

                // Unloading ends the test so the view model's load-time setup is undone before the
                // mocks are discarded.
                await viewModel.OnUnloaded();
            });
        }
    }
}

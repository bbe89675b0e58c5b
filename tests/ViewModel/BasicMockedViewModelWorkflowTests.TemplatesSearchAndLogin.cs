/*
 * Four tests drive the new-mail, mail-pattern, wizard, login and case-search view models against
 * BasicMocks, calling their load hooks in the order OnLoaded, OnDataLoaded, OnUnloaded inside
 * RunOnSta. Events travel through the mocked broker: publishing SelectedTemplateEvent or
 * BuildCompletedEvent reaches the view models, and the tests also subscribe to capture what the
 * view models publish. Work started by a command is awaited by spinning on a visible condition,
 * while search-key changes are followed by dispatcher pumping before the filtered lists are read.
 * Navigation is checked through the strings the navigation mock records in Navigations.
 */
namespace AddIn_Test_Project.Tests.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using TelroVo.Core.Outlook.Model;
    using TelroVo.Kleos.Outlook.Infrastractures;
    using TelroVo.Kleos.Outlook.Infrastructures;
    using TelroVo.Kleos.Outlook.Infrastructures.Services;
    using TelroVo.Kleos.Outlook.Localizations;
    using TelroVo.Kleos.Outlook.Model;
    using TelroVo.Kleos.Outlook.ViewModel;
    using TelroVo.Kleos.Outlook.ViewModel.Events;
    using TelroVo.Kleos.Outlook.ViewModel.Scenarios.NewMail.Helpers;

    public partial class BasicMockedViewModelWorkflowTests
    {
        /// <summary>
        /// Subject and all three recipient lists are emptied first, so the assertions after
        /// BuildCompletedEvent can pass only if the template's recipients and subject were written
        /// into this same MailItem object.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void NewMail_SearchTemplateEventsAndFiltersUseBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var mail = Samples.MailItem(true);
                mail.Subject = String.Empty;
                mail.TO.Clear();
                mail.CC.Clear();
                mail.BCC.Clear();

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

                // The search keys are set between OnLoaded and OnDataLoaded, so the data load runs
                // with both filters in place; the Any() checks below require at least one
                // recipient and one attachment to remain under those keys.
                await viewModel.OnLoaded();
                viewModel.SearchKeyRecipients = "recipient";
                viewModel.SearchKeyAttachments = "document";
                await viewModel.OnDataLoaded();
                DrainDispatcher();

                Assert.IsTrue(viewModel.Recipients.Any());
                Assert.IsTrue(viewModel.Attachments.Any());

                var template = Samples.TemplateInfo(9, "Generated Template");
                // After the command runs and the template is published, the navigation log must
                // hold an entry naming the wizard view model's interface.
                viewModel.MailPatternCommand.Execute();
                mocks.Broker.Publish<SelectedTemplateEvent, TemplateInfo>(template);
                // AreSame checks reference identity, so the view model must keep the published
                // TemplateInfo instance rather than a copy.
                Assert.AreSame(template, viewModel.SelectedTemplate);
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IWizardCreateMailViewModel")));

                // The build result carries one recipient per list and a subject split by a
                // newline. The subject assertion expects the newline to become a single space, so
                // "Generated" + NewLine + "Subject" must end up as "Generated Subject". The body
                // is not asserted here.
                mocks.Broker.Publish<BuildCompletedEvent, BuildCompletedEventArgs>(new BuildCompletedEventArgs
                {
                    MailItemInfo = new MailItemWizardInfo
                    {
                        MailItemInfo = new MailItemInfo
                        {
                            TO = new List<RecipientInfo> { Samples.RecipientInfo("to-template@example.invalid", 51) },
                            CC = new List<RecipientInfo>
                            {
                                new RecipientInfo { Email = "cc-template@example.invalid", Type = RecipientTypeInfo.CC }
                            },
                            BCC = new List<RecipientInfo>
                            {
                                new RecipientInfo { Email = "bcc-template@example.invalid", Type = RecipientTypeInfo.BCC }
                            },
                            Subject = "Generated" + System.Environment.NewLine + "Subject",
                            Body = "prefix<style type=\"text/css\"><p>First</p><p class=\"existing\">Second</p>"
                        }
                    }
                });

                Assert.IsTrue(mail.TO.Any(x => x.Email == "to-template@example.invalid"));
                Assert.IsTrue(mail.CC.Any(x => x.Email == "cc-template@example.invalid"));
                Assert.IsTrue(mail.BCC.Any(x => x.Email == "bcc-template@example.invalid"));
                Assert.AreEqual("Generated Subject", mail.Subject);

                // Each key is cleared on its own and followed by pumping and draining, so the work
                // queued by one change runs before the next change and before OnUnloaded; nothing
                // is asserted, so this part passes as long as none of it throws.
                viewModel.SearchKeyRecipients = String.Empty;
                PumpDispatcher(1600);
                DrainDispatcher();
                viewModel.SearchKeyAttachments = String.Empty;
                PumpDispatcher(1600);
                DrainDispatcher();
                await viewModel.OnUnloaded();
            });
        }

        /// <summary>
        /// Runs template selection end to end: the pattern view model loads and filters templates,
        /// its selection is captured from the broker, and that captured template seeds the wizard,
        /// whose OK command must publish one successful build.
        /// </summary>
        [TestMethod]
        public void MailPatternAndWizardCompileWithBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var selectedTemplates = new List<TemplateInfo>();
                var completedBuilds = new List<BuildCompletedEventArgs>();

                // Subscribing with List.Add records every publish, so the Count and Single checks
                // below catch both a missing event and a duplicate one.
                mocks.Broker.Subscribe<SelectedTemplateEvent, TemplateInfo>(selectedTemplates.Add);
                mocks.Broker.Subscribe<BuildCompletedEvent, BuildCompletedEventArgs>(completedBuilds.Add);

                var pattern = new MailPatternViewModel(
                    mocks.Broker,
                    mocks.MailPatterns,
                    mocks.State,
                    mocks.Navigation,
                    mocks.Localization,
                    mocks.Environment);

                await pattern.OnDataLoaded();

                // The mocked template store must yield three templates, the first under a folder
                // named Root, and a non-empty recent list.
                Assert.IsTrue(pattern.ThereIsRecentTemplates);
                Assert.AreEqual(3, pattern.Templates.Count());
                Assert.AreEqual("Root", pattern.Templates.First().DefaultFolder.Name);

                // The counts are read straight after the setter with no dispatcher pumping, so
                // both the full list and the recent list must shrink to the single "Invoice" match
                // at once.
                pattern.SearchKey = "Invoice";
                Assert.AreEqual(1, pattern.Templates.Count());
                Assert.AreEqual(1, pattern.RecentTemplates.Count());
                // Assigning SelectedTemplate must publish SelectedTemplateEvent exactly once and
                // record a Back navigation, as the next two assertions check.
                pattern.SelectedTemplate = pattern.Templates.Single();

                Assert.AreEqual(1, selectedTemplates.Count);
                Assert.IsTrue(mocks.Navigation.Navigations.Contains("Back"));

                // The wizard gets the exact TemplateInfo captured from the broker, not one read
                // from pattern.Templates.
                var wizard = new WizardCreateMailViewModel(
                    mocks.Broker,
                    mocks.State,
                    mocks.MailPatterns,
                    mocks.Navigation,
                    mocks.Localization,
                    mocks.Environment)
                {
                    Template = selectedTemplates.Single(),
                    SelectedId = 1
                };

                // Loading must compile the template exactly once and produce two request entries
                // that all carry the same Error text.
                await wizard.OnDataLoaded();
                Assert.AreEqual(1, mocks.MailPatterns.InitialCompileCount);
                Assert.AreEqual(2, wizard.RequestsInfoViewModel.Count);
                Assert.IsTrue(wizard.RequestsInfoViewModel.All(x => x.Error == "Resources/Kleos.Outlook.AddIn/Content_ToolTip/"));

                // One entry is answered with text and the other by picking the first list item, so
                // both kinds of input are set before OK.
                wizard.RequestsInfoViewModel.First().Answer = "typed answer";
                wizard.RequestsInfoViewModel.Last().SelectedListItem = wizard.RequestsInfoViewModel.Last().ListView.First();
                wizard.OkCommand.Execute();
                // OkCommand finishes asynchronously, so the test waits until the build event has
                // been captured before checking the answer compile count and the result.
                SpinUntil(() => completedBuilds.Count == 1);

                Assert.AreEqual(1, mocks.MailPatterns.AnswerCompileCount);
                Assert.IsTrue(completedBuilds.Single().MailItemInfo.Succeded);
                // The check uses >= 2 because selecting the pattern already recorded one Back, and
                // OK must add at least one more.
                Assert.IsTrue(mocks.Navigation.Navigations.Count(x => x == "Back") >= 2);
            });
        }

        /// <summary>
        /// Covers a failed login, then case search on the same mocks: a hit, then no hit, then an
        /// empty key that brings back recent cases.
        /// </summary>
        [TestMethod]
        public void LoginFailureAndSearchCasesFilteringUseBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                // With a null Context on the login mock the login must fail, and the test waits
                // for IsLoginError and then expects "Login failed" in the message.
                mocks.Login.Context = null;
                var login = new LoginViewModel(
                    mocks.Broker,
                    mocks.Environment,
                    mocks.Settings,
                    mocks.State,
                    mocks.Login,
                    mocks.Navigation,
                    mocks.Localization,
                    mocks.TokenStore)
                {
                    Username = "bad",
                    Lawfirm = "DEMO",
                    Password = "wrong"
                };

                AttachDispatcher(login);
                login.LoginCommand.Execute();
                SpinUntil(() => login.IsLoginError);

                Assert.IsTrue(login.ErrorMessage.Contains("Login failed"));

                // The cases the mock returns are replaced before each search, so each SearchKey
                // change is checked against the list set just before it.
                mocks.Cases.OfficeAddinCases = new[] { Samples.CaseInfo(30) };
                var search = new SearchCasesViewModel(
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

                AttachDispatcher(search);
                await search.OnLoaded();
                await search.OnDataLoaded();
                search.SearchKey = "case";
                // After pumping, the "case" search must show exactly one case with ID 30, with
                // IsSearching set and GetRecentCase cleared.
                PumpDispatcher(1600);

                Assert.IsTrue(search.IsSearching);
                Assert.IsFalse(search.GetRecentCase);
                Assert.AreEqual(30, search.Cases.Single().ID);

                // An empty result must turn on the not-found state and hide the case list.
                mocks.Cases.OfficeAddinCases = Enumerable.Empty<CaseInfo>();
                search.SearchKey = "none";
                PumpDispatcher(1600);

                Assert.IsTrue(search.VisibilityCasesNotFound);
                Assert.IsFalse(search.ListCases);

                // Clearing the key must switch back to recent cases with the list visible again.
                search.SearchKey = String.Empty;
                PumpDispatcher(1600);
                Assert.IsTrue(search.GetRecentCase);
                Assert.IsTrue(search.ListCases);
                await search.OnUnloaded();
            });
        }

        /// <summary>
        /// Uses two separate mock sets: one checks that saved state fills the fields during
        /// construction, the other that a successful login with IsCheck false removes the
        /// remembered username and law firm.
        /// </summary>
        [TestMethod]
        public void LoginRememberMeAndUncheckedStateUseBasicMocks()
        {
            RunOnSta(async () =>
            {
                var rememberedState = Samples.LoginState();
                rememberedState.AutoLogin = true;
                var rememberedMocks = new BasicMocks();
                // The state is saved before construction and the asserts follow the constructor
                // with no load call, so the constructor itself must read these keys; with
                // AutoLogin saved as true, IsCheck is expected true.
                rememberedMocks.State.save(rememberedState, "ILoginViewModel");
                rememberedMocks.State.save("remembered.user", "LastUserNameLogged");
                rememberedMocks.State.save("DEMOLAW", "LastLawFirmLogged");

                var rememberedLogin = new LoginViewModel(
                    rememberedMocks.Broker,
                    rememberedMocks.Environment,
                    rememberedMocks.Settings,
                    rememberedMocks.State,
                    rememberedMocks.Login,
                    rememberedMocks.Navigation,
                    rememberedMocks.Localization,
                    rememberedMocks.TokenStore);

                Assert.AreEqual("remembered.user", rememberedLogin.Username);
                Assert.AreEqual("DEMOLAW", rememberedLogin.Lawfirm);
                Assert.IsTrue(rememberedLogin.IsCheck);

                var loginMocks = new BasicMocks();
                // Old values are stored first so the assertions can show that an unchecked login
                // deletes them.
                loginMocks.State.save("old.user", "LastUserNameLogged");
                loginMocks.State.save("OLDLAW", "LastLawFirmLogged");
                var login = new LoginViewModel(
                    loginMocks.Broker,
                    loginMocks.Environment,
                    loginMocks.Settings,
                    loginMocks.State,
                    loginMocks.Login,
                    loginMocks.Navigation,
                    loginMocks.Localization,
                    loginMocks.TokenStore)
                {
                    Username = "Tester",
                    Lawfirm = "DEMO",
                    Password = "Password",
                    IsCheck = false
                };

                AttachDispatcher(login);
                await login.OnLoaded();
                login.LoginCommand.Execute();
                // The wait compares against lower-case "tester" although the view model was given
                // "Tester"; the second wait holds until the login type key is written as
                // "DaLogin".
                SpinUntil(() => loginMocks.Environment.GetUserInfo().User.UserName == "tester");
                SpinUntil(() => loginMocks.State.Load<String>("LoginType") == "DaLogin");

                Assert.IsFalse(login.IsLoginError);
                // ContainKey is checked, so both remembered keys must be removed, not just set to
                // empty values.
                Assert.IsFalse(loginMocks.State.ContainKey("LastUserNameLogged"));
                Assert.IsFalse(loginMocks.State.ContainKey("LastLawFirmLogged"));
                Assert.AreEqual("DaLogin", loginMocks.State.Load<String>("LoginType"));
                await login.OnUnloaded();
            });
        }
    }
}

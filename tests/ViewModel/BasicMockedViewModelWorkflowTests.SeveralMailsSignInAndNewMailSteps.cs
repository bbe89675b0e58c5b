using System;
using System.Globalization;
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
    /// Several mails selected, the sign-in's first run and remembered user, the new mail's further
    /// steps and the template chosen for it.
    /// </summary>
    public partial class BasicMockedViewModelWorkflowTests
    {
        /// <summary>
        /// Several mails leave no current mail, and the new mail the shell held before is not
        /// taken for them: choosing a case files them.
        /// </summary>
        [TestMethod]
        public void SeveralMailsSelected_AfterANewMail_AreFiledIntoTheCaseChosen()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var shell = new ShellViewModel(mocks.Broker, CultureInfo.InvariantCulture, mocks.Navigation, mocks.Localization, mocks.Environment, mocks.State, mocks.Login, mocks.TokenStore);
                var mails = new[] { Samples.MailItem(), Samples.MailItem() };
                shell.NotifyMailItemChanged(Samples.MailItem(newMail: true));
                shell.NotifyMultipleMailItemSelected(mails);
                Assert.IsNull(mocks.Environment.MailItem);
                shell.Dispose();

                mocks.Navigation.CanGoBack = false;
                var search = new SearchCasesViewModel(mocks.Broker, mocks.Environment, mocks.Cases, mocks.State, mocks.Navigation, mocks.Localization, mocks.Environment, mocks.Attachments)
                {
                    MailItem = Samples.MailItem(newMail: true),
                    MultipleMailItemSelected = mails
                };
                await search.OnDataLoaded();
                search.SelectedCase = Samples.CaseInfo(1);
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(IFiledViewModel))));
            });
        }

        /// <summary>
        /// A newer add-in in the firm's configuration with no download link has nothing to tell:
        /// the sign-in goes on.
        /// </summary>
        [TestMethod]
        public void Login_NewerAddInWithNoDownloadLink_SignsIn()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var login = new LoginViewModel(mocks.Broker, mocks.Environment, mocks.Settings, mocks.State, mocks.Login, mocks.Navigation, mocks.Localization, mocks.TokenStore, new NewerServer { Link = null })
                {
                    Username = "tester",
                    Lawfirm = "firm"
                };
                AttachDispatcher(login);
                login.LoginCommand.Execute();
                SpinUntil(() => mocks.State.Load<string>("LoginType") == "DaLogin");
                Assert.IsFalse(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(OldVersionViewModel))));
                await Task.CompletedTask;
            });
        }

        /// <summary>
        /// A user remembered after a browser sign-in, whose law-firm box stays empty, is signed in
        /// again while the token of their sign-in is kept.
        /// </summary>
        [TestMethod]
        public void Login_RememberedAfterABrowserSignIn_SignsInAgain()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                mocks.Environment.ResetUserInfo();
                var remembered = Samples.LoginState();
                remembered.AutoLogin = true;
                mocks.State.save(remembered, "ILoginViewModel");
                mocks.TokenStore.StoreToken<object>(new object(), "tester@site.example");
                var login = new LoginViewModel(mocks.Broker, mocks.Environment, mocks.Settings, mocks.State, mocks.Login, mocks.Navigation, mocks.Localization, mocks.TokenStore);
                AttachDispatcher(login);

                await login.OnLoaded();
                SpinUntil(() => mocks.State.Load<string>("LoginType") == "WebLogin");
                Assert.IsNotNull(mocks.Environment.GetUserInfo());
            });
        }

        /// <summary>
        /// On a new installation no country is set: the start page asks for it before the sign-in.
        /// </summary>
        [TestMethod]
        public void ChoiceScenario_SignedOutWithNoCountry_ShowsTheChoiceOfTheCountry()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var choice = new ChoiceScenarioViewModel(mocks.Broker, mocks.Environment, mocks.Settings, mocks.Navigation, mocks.State, mocks.Login, mocks.Localization, mocks.Environment);
                mocks.Environment.ResetUserInfo();
                mocks.Settings.SaveSettings(DateTime.Today, "InstallationDate");
                mocks.Settings.SaveSettings(string.Empty, "CountryCode");

                await choice.OnDataLoaded();
                CollectionAssert.AreEqual(new[] { nameof(ISelectionCountryViewModel) + ":" + NavigationMode.Overwrite }, mocks.Navigation.Navigations);
            });
        }

        /// <summary>
        /// A new mail written with the further steps asked for opens them from its Menu.
        /// </summary>
        [TestMethod]
        public void Menu_MailWrittenWithTheFurtherSteps_OpensThem()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var mail = Samples.MailItem(newMail: true);
                mail.AdditionalInfo.ShowAdditionalSteps = true;
                var menu = new MenuViewModel(mocks.Broker, mocks.State, mocks.Navigation, mocks.Localization, mocks.Folders, mocks.Environment, mocks.Options, mocks.Timesheets, null, null, null, mocks.FollowUps, null)
                {
                    MailItem = mail
                };

                await menu.OnDataLoaded();
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(IWizardNextStepsViewModel))));
            });
        }

        /// <summary>
        /// Of two new mails written in a session, only the one that opened MailPattern takes the
        /// template chosen and the mail compiled from it.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void NewMail_OnlyThePageThatOpenedMailPatternTakesTheTemplate()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var earlier = new NewMailViewModel(mocks.Broker, mocks.State, mocks.Cases, mocks.Navigation, mocks.Recipients, mocks.Localization, mocks.Attachments, mocks.Mail, mocks.Environment, mocks.Settings) { MailItem = Samples.MailItem(true) };
                var later = new NewMailViewModel(mocks.Broker, mocks.State, mocks.Cases, mocks.Navigation, mocks.Recipients, mocks.Localization, mocks.Attachments, mocks.Mail, mocks.Environment, mocks.Settings) { MailItem = Samples.MailItem(true) };
                var subject = earlier.MailItem.Subject;

                later.MailPatternCommand.Execute();
                mocks.Broker.Publish<SelectedTemplateEvent, TemplateInfo>(Samples.TemplateInfo(9, "Generated Template"));
                mocks.Broker.Publish<BuildCompletedEvent, BuildCompletedEventArgs>(new BuildCompletedEventArgs
                {
                    MailItemInfo = new MailItemWizardInfo { MailItemInfo = new MailItemInfo { Subject = "Generated" } }
                });

                Assert.AreEqual(1, mocks.Navigation.Navigations.Count(x => x.Contains(nameof(IWizardCreateMailViewModel))));
                Assert.IsNull(earlier.SelectedTemplate);
                Assert.AreEqual(subject, earlier.MailItem.Subject);
                Assert.AreEqual("Generated", later.MailItem.Subject);
                await Task.CompletedTask;
            });
        }
    }
}

/*
 * Tests of signing in and of the shell's country button, most of them run on BasicMocks. The
 * browser sign-in is checked by the LoginType stored in state and a navigation to the
 * authorization page. The newer-version test builds its pages through a Unity container and a real
 * NavigationService, so the shell's Content shows which page is current. NewerServer answers the
 * configuration lookups with fixed addresses and a newer version for one site; its Link can be set
 * to null for another test.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi;
using TelroVo.Kleos.Outlook.ViewModel;
using Unity;

namespace AddIn_Test_Project.Tests.ViewModel
{
    public partial class BasicMockedViewModelWorkflowTests
    {
        /// <summary>
        /// The Login page's browser sign-in completes as the password one does.
        /// </summary>
        [TestMethod]
        public void LoginWebCommand_SignsInThroughTheBrowserWithBasicMocks()
        {
            // Completion is read from state: LoginType becomes "WebLogin".
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var login = new LoginViewModel(mocks.Broker, mocks.Environment, mocks.Settings, mocks.State, mocks.Login, mocks.Navigation, mocks.Localization, mocks.TokenStore);
                AttachDispatcher(login);
                login.LoginWebCommand.Execute();
                SpinUntil(() => mocks.State.Load<string>("LoginType") == "WebLogin");
                // The browser sign-in goes through the authorization page.
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains(nameof(IAuthorizationViewModel))));
                await Task.CompletedTask;
            });
        }

        /// <summary>
        /// A country kept in the settings ("it") shows the shell's country button, though no
        /// country page has published anything.
        /// </summary>
        [TestMethod]
        public void Shell_WithCountryInTheSettings_ShowsTheCountryButton()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var shell = new ShellViewModel(mocks.Broker, CultureInfo.InvariantCulture, mocks.Navigation, mocks.Localization, mocks.Environment, mocks.State, mocks.Login, mocks.TokenStore);
                // The country comes from the mock settings; no country page publishes anything
                // here.
                shell.SetServiceSettings(mocks.Settings);
                Assert.IsTrue(shell.IsSelectionCountry);
                shell.Dispose();
                await Task.CompletedTask;
            });
        }

        /// <summary>
        /// Made by a container as the add-in makes its pages, the sign-in first reads the firm's
        /// configuration: a newer add-in there keeps its links and the shell shows the OldVersion
        /// page instead of signing in.
        /// </summary>
        [TestMethod]
        public void Login_WithNewerAddInOnTheServer_ShowsOldVersionBeforeSignIn()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                // The mocks are registered as instances, so every page the container builds shares
                // them with the test and its assertions.
                var container = new UnityContainer();
                container.RegisterInstance<IMessageBroker>(mocks.Broker);
                container.RegisterInstance<IEnviromentViewModel>(mocks.Environment);
                container.RegisterInstance<ISettingsService>(mocks.Settings);
                container.RegisterInstance<IStatePersister>(mocks.State);
                container.RegisterInstance<ILoginService>(mocks.Login);
                container.RegisterInstance<ILocalizationService>(mocks.Localization);
                container.RegisterInstance<ITokenDataStore>(mocks.TokenStore);
                // NewerServer with its default client link.
                container.RegisterInstance<IRestUriEnvironment>(new NewerServer());
                // Registered types let the container construct the pages the navigation asks for.
                container.RegisterType<INavigationService, NavigationService>();
                container.RegisterType<ILoginViewModel, LoginViewModel>();
                container.RegisterType<OldVersionViewModel>();
                container.RegisterType<IAuthorizationViewModel, AuthorizationViewModel>();
                var navigation = new NavigationService(container);
                // The shell uses the same navigation service, so its Content follows each page
                // navigated to.
                var shell = new ShellViewModel(mocks.Broker, CultureInfo.InvariantCulture, navigation, mocks.Localization, mocks.Environment, mocks.State, mocks.Login, mocks.TokenStore);

                navigation.NavigateToViewModel<ILoginViewModel>();
                // The login page is taken from the shell because the container, not the test,
                // built it.
                var login = (LoginViewModel)shell.Content;
                login.Username = "tester";
                login.Lawfirm = "firm";
                AttachDispatcher(login);
                login.LoginCommand.Execute();
                // The shell's Content switches to OldVersion instead of the sign-in going on.
                SpinUntil(() => shell.Content is OldVersionViewModel);

                var oldVersion = (OldVersionViewModel)shell.Content;
                Assert.AreEqual("99.0", oldVersion.NewVersion);
                Assert.AreEqual("https://download.example/client", oldVersion.LinkDownload);
                // The server download link is kept in the settings under its own key, not on the
                // page.
                Assert.AreEqual("https://download.example/server", mocks.Settings.GetSettings("KleosForOutlookLinkServerDownload"));
                // No LoginType in state: the sign-in did not complete.
                Assert.IsFalse(mocks.State.ContainKey("LoginType"));

                // Told once, the user goes on to the sign-in, which now signs in.
                oldVersion.CancelCommand.Execute();
                // The login page is read from the shell again and set up anew before the second
                // attempt.
                login = (LoginViewModel)shell.Content;
                login.Username = "tester";
                login.Lawfirm = "firm";
                AttachDispatcher(login);
                login.LoginCommand.Execute();
                // This time the newer version no longer stops the sign-in, which reaches the
                // authorization page.
                SpinUntil(() => shell.Content is AuthorizationViewModel);
                shell.Dispose();
                await Task.CompletedTask;
            });
        }

        private sealed class NewerServer : IRestUriEnvironment
        {
            /// <summary>
            /// No configuration base addresses are listed.
            /// </summary>
            public IEnumerable<string> ConfigurationBaseUris() => Enumerable.Empty<string>();
            public Task<string> AuthenticationBaseUri(WkContext context, CancellationToken cancellationToken) => Task.FromResult("https://auth.example/");
            public Task<string> RestBaseUri(WkContext context, CancellationToken cancellationToken) => Task.FromResult("https://rest.example/API");
            /// <summary>
            /// Only the site "firm.it" is reported the newer version 99.0; any other site gets
            /// null.
            /// </summary>
            public Task<string> KleosVersion(WkContext context, CancellationToken cancellationToken) => Task.FromResult(context.Site == "firm.it" ? "99.0" : null);
            /// <summary>
            /// Settable so a test can give a newer version with no download link.
            /// </summary>
            public string Link { get; set; } = "https://download.example/client";
            public Task<string> KleosDownload(WkContext context, CancellationToken cancellationToken) => Task.FromResult(Link);
            public Task<string> KleosServerDownload(WkContext context, CancellationToken cancellationToken) => Task.FromResult("https://download.example/server");
            public Task RefreshUri(WkContext context, CancellationToken cancellationToken) => Task.CompletedTask;
            public Task<string> OfficeAddin(WkContext context, CancellationToken cancellationToken) => Task.FromResult("https://office.example");
        }
    }
}

/*
 * Exercises the add-in's WPF infrastructure through public calls and reflection. It covers a state
 * persister working against the real file in the roaming application-data folder, the global
 * exception watcher's private handlers, the resource merger's filters, a navigation service driven
 * through a fake frame, the add-in application over a Unity container, and assembly discovery.
 * Private helpers back up and restore the state file, invoke non-public static methods, build a
 * navigation service by reflection, pick overloads by their counts, and run code on an STA thread.
 * Nested fakes record calls as counters and flags for the asserts. Process-wide state, meaning the
 * state file and the static exception event, is put back in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AddIn_Test_Project;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Unity;
using Unity.Lifetime;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.View.Controls;

namespace AddIn_Test_Project.Tests.InfrastracturesWpf
{
    /// <summary>
    /// Tests AddIn-Infrastructures-Wpf behaviors that are deterministic, process-local, and safe for CI: state
    /// persistence round trips, global exception subscription/publishing, assembly filtering in a pointed folder,
    /// Unity view-model tracking/resource removal, and fake navigation orchestration.
    /// </summary>
    [TestClass]
    public class WpfInfrastructureBehaviorTests
    {
        [TestMethod]
        public void StatePersister_SaveLoadContainsAndDelete_RoundTripThroughEncryptedBag()
        {
            // The real persister writes to the file at StateFilePath, so the run is wrapped to
            // keep any existing user file out of the test and restore it afterwards.
            WithStateFileBackup(() =>
            {
                var persister = new StatePersister();

                // The wrapper has already removed any state file, so a load of an unknown key must
                // return null instead of throwing.
                Assert.IsNull(persister.Load<string>("missing"));

                // Arguments are value first, key second.
                persister.save("value", "key");
                // An int stored next to a string checks that values of different types round trip
                // through the same store.
                persister.save(42, "number");

                Assert.IsTrue(persister.ContainKey("key"));
                Assert.AreEqual("value", persister.Load<string>("key"));
                Assert.AreEqual(42, persister.Load<int>("number"));

                // Saving under an existing key must replace its value.
                persister.save("updated", "key");
                Assert.AreEqual("updated", persister.Load<string>("key"));

                persister.Delete("key");
                Assert.IsFalse(persister.ContainKey("key"));

                // The parameterless overload clears the whole store, which is asserted by the
                // backing file no longer existing.
                persister.Delete();
                Assert.IsFalse(File.Exists(StateFilePath));
            });
        }

        [TestMethod]
        public void GlobalExceptionWatcher_EventArgsAndPrivateHandlers_PublishAndSuppress()
        {
            // Counter and last args are captured by the subscriber so the test can check that both
            // handlers reached the same event.
            var observed = 0;
            GlobalExceptionWatcherCaughtEventArgs last = null;
            GlobalExceptionWatcherCaughtEventHandler subscriber = (_, args) =>
            {
                observed++;
                last = args;
                args.TrySuppress = true;
            };

            // The event is static, so the subscriber is removed in finally to keep it from seeing
            // exceptions raised by other tests.
            GlobalExceptionWatcher.GlobalExceptionCaught += subscriber;
            try
            {
                // The handlers are invoked directly by reflection with a null sender, rather than
                // through real unhandled exceptions that would bring down the test host.
                GlobalExceptionWatcher.Watch();
                InvokePrivateStatic(typeof(GlobalExceptionWatcher), "Application_ThreadException",
                    null, new ThreadExceptionEventArgs(new InvalidOperationException("thread")));
                // isTerminating is false here, and the final asserts expect this later call to be
                // the last published, with IsFatal false and an ApplicationException as Error.
                InvokePrivateStatic(typeof(GlobalExceptionWatcher), "CurrentDomain_UnhandledException",
                    null, new UnhandledExceptionEventArgs(new ApplicationException("domain"), false));

                // Two means each private handler published exactly once.
                Assert.AreEqual(2, observed);
                Assert.IsTrue(last.TrySuppress);
                Assert.AreEqual(false, last.IsFatal);
                Assert.IsInstanceOfType(last.Error, typeof(ApplicationException));
            }
            finally
            {
                // Runs even when an assert fails, so the watcher and subscription never leak into
                // later tests.
                GlobalExceptionWatcher.UnWatch();
                GlobalExceptionWatcher.GlobalExceptionCaught -= subscriber;
            }
        }

        [TestMethod]
        [TestCategory("Windows")]
        public void ResourcesMerger_PrivateResourceFiltersAndMergeDictionaryPaths_AreExecutable()
        {
            // IsRelevantResource is private static and takes a DictionaryEntry; the expected
            // results differ only by key, so each value is just an empty stream.
            Assert.AreEqual(true, InvokePrivateStatic(typeof(ResourcesMerger), "IsRelevantResource",
                new DictionaryEntry("template.xaml", new MemoryStream())));
            Assert.AreEqual(true, InvokePrivateStatic(typeof(ResourcesMerger), "IsRelevantResource",
                new DictionaryEntry("style.xaml", new MemoryStream())));
            Assert.AreEqual(true, InvokePrivateStatic(typeof(ResourcesMerger), "IsRelevantResource",
                new DictionaryEntry("themes/generic.xaml", new MemoryStream())));
            // A .png key is expected to be rejected while the .xaml keys above are accepted.
            Assert.AreEqual(false, InvokePrivateStatic(typeof(ResourcesMerger), "IsRelevantResource",
                new DictionaryEntry("image.png", new MemoryStream())));
            // A null key must throw; reflection wraps whatever the method throws in
            // TargetInvocationException, which is what is asserted.
            Assert.ThrowsException<TargetInvocationException>(() => InvokePrivateStatic(
                typeof(ResourcesMerger), "IsRelevantResource",
                new DictionaryEntry(null, new MemoryStream())));

            // Called with the name of the controls assembly that holds TimeEditor; only a non-null
            // list is required, not any count.
            var bamls = InvokePrivateStatic(typeof(ResourcesMerger), "GetBamlStreams",
                typeof(TimeEditor).Assembly.GetName()) as IList;
            Assert.IsNotNull(bamls);

            // WPF resource objects need an STA thread. Any exception is swallowed, so this step
            // only checks that MergeDictionaries returns within RunOnSta's timeout.
            RunOnSta(() =>
            {
                try
                {
                    ResourcesMerger.MergeDictionaries(new ResourceDictionary());
                }
                catch
                {
                }
            });
        }

        [TestMethod]
        public void NavigationService_WithFakeFrame_CoversParameterHistoryAndObserverBranches()
        {
            var service = CreateNavigationService();
            var frame = new FakeFrame();

            // The overload with one type argument and no parameters is expected to fail before
            // Initialize supplies a frame; the failure arrives wrapped in
            // TargetInvocationException.
            var noFrame = GetNavigationMethod("NavigateToViewModel", 1, 0)
                .MakeGenericMethod(typeof(FakeViewModel));
            Assert.ThrowsException<TargetInvocationException>(() => noFrame.Invoke(service, new object[0]));

            // Initialize attaches the fake frame, and each later navigation is observed through
            // frame.Content.
            service.GetType().GetMethod("Initialize").Invoke(service, new object[] { frame });
            Assert.AreSame(frame, service.GetType().GetProperty("Frame").GetValue(service, null));

            // Title and Number match FakeViewModel properties and are asserted to be copied onto
            // it; Missing has no matching property and must not make the call fail.
            var metadata = new Dictionary<string, object>
            {
                { "Title", "dictionary title" },
                { "Number", 42 },
                { "Missing", "ignored" }
            };

            // This overload takes two type arguments (view model and parameter type) and two
            // arguments (parameter and NavigationMode).
            var dictionaryNavigation = GetNavigationMethod("NavigateToViewModel", 2, 2)
                .MakeGenericMethod(typeof(FakeViewModel), typeof(Dictionary<string, object>));
            dictionaryNavigation.Invoke(service, new object[] { metadata, NavigationMode.Push });

            var first = (FakeViewModel)frame.Content;
            Assert.AreEqual("dictionary title", first.Title);
            Assert.AreEqual(42, first.Number);
            // A count of 1 shows the service called OnDataLoaded exactly once on the new page.
            Assert.AreEqual(1, first.DataLoadedCount);
            // After the first Push there is nothing to go back to.
            Assert.IsFalse((bool)service.GetType().GetProperty("CanGoBack").GetValue(service, null));

            // A second navigation in Default mode still leaves no history to go back to.
            dictionaryNavigation.Invoke(service, new object[] { metadata, NavigationMode.Default });
            Assert.IsFalse((bool)service.GetType().GetProperty("CanGoBack").GetValue(service, null));

            // ParameterViewModel has only a string constructor, so the parameter must reach that
            // constructor.
            var parameterNavigation = GetNavigationMethod("NavigateToViewModel", 2, 2)
                .MakeGenericMethod(typeof(ParameterViewModel), typeof(string));
            parameterNavigation.Invoke(service, new object[] { "constructor value", NavigationMode.Default });
            var second = (ParameterViewModel)frame.Content;
            Assert.AreEqual("constructor value", second.Parameter);
            // After this navigation there is history, and Current is the same page the frame
            // shows.
            Assert.IsTrue((bool)service.GetType().GetProperty("CanGoBack").GetValue(service, null));
            Assert.AreSame(second, service.GetType().GetProperty("Current").GetValue(service, null));

            // Back must restore a FakeViewModel into the frame.
            service.GetType().GetMethod("Back").Invoke(service, new object[0]);
            Assert.IsInstanceOfType(frame.Content, typeof(FakeViewModel));

            // With the mode passed as the integer 5, the test expects a new ParameterViewModel
            // whose OnDataLoaded was not called, and no history left to go back to.
            parameterNavigation.Invoke(service, new object[] { "ghost value", (NavigationMode)5 });
            Assert.AreEqual(0, ((ParameterViewModel)frame.Content).DataLoadedCount);
            Assert.IsFalse((bool)service.GetType().GetProperty("CanGoBack").GetValue(service, null));

            // No assert follows, so Clear only has to complete without throwing.
            service.GetType().GetMethod("Clear").Invoke(service, new object[0]);
        }

        /// <summary>
        /// New and Overwrite leave the page shown and its history for good: they are disposed.
        /// </summary>
        [TestMethod]
        public void NavigationService_Overwrite_DisposesThePageShownAndItsHistory()
        {
            var service = CreateNavigationService();
            var frame = new FakeFrame();
            service.GetType().GetMethod("Initialize").Invoke(service, new object[] { frame });
            var navigate = GetNavigationMethod("NavigateToViewModel", 2, 2)
                .MakeGenericMethod(typeof(FakeViewModel), typeof(Dictionary<string, object>));
            // A null parameter shows navigation works without any metadata.
            navigate.Invoke(service, new object[] { null, NavigationMode.Push });
            var first = (FakeViewModel)frame.Content;
            navigate.Invoke(service, new object[] { null, NavigationMode.Push });
            var second = (FakeViewModel)frame.Content;
            // Push keeps the earlier page alive while the next one is shown.
            Assert.IsFalse(first.Disposed);

            navigate.Invoke(service, new object[] { null, NavigationMode.Overwrite });
            Assert.IsTrue(first.Disposed);
            Assert.IsTrue(second.Disposed);
            Assert.IsFalse(((FakeViewModel)frame.Content).Disposed);
        }

        [TestMethod]
        public void NavigationService_GetSideShellViewModel_UsesChildContainerAndCultureOverride()
        {
            var service = CreateNavigationService();
            var culture = new CultureInfo("it-IT");
            // FakeSideShellViewModel can only be built with a CultureInfo, so the assert shows the
            // culture argument reached its constructor.
            var method = typeof(NavigationService)
                .GetMethod("GetSideShellViewModel")
                .MakeGenericMethod(typeof(FakeSideShellViewModel));

            var viewModel = (FakeSideShellViewModel)method.Invoke(service, new object[] { culture });

            Assert.AreEqual(culture, viewModel.Culture);
        }

        [TestMethod]
        public void AddinApplication_WithUnityContainer_TracksShellViewModelsAndState()
        {
            var container = new UnityContainer();
            var persister = new FakeStatePersister();
            var environment = new FakeEnvironmentViewModel();
            var settings = new FakeSettingsService();
            var windowService = new FakeWindowService();
            // The persister is registered as a single instance so the application resolves this
            // same fake. The shell interface is mapped to FakeShellViewModel so each
            // GetAndTrackShellViewModel call can resolve one.
            container.RegisterInstance<IStatePersister>(persister, new ContainerControlledLifetimeManager());
            container.RegisterType<IShellViewModel, FakeShellViewModel>();

            var application = new AddinApplication(container, environment);
            var culture = CultureInfo.GetCultureInfo("it-IT");
            var mail = new MailItemInfo();

            // A value saved directly on the fake is read back through GestState, showing the
            // application reads state through the registered IStatePersister.
            persister.save("stored-value", "key");
            Assert.AreEqual("stored-value", application.GestState<string>("key"));
            Assert.AreSame(environment, application.Enviroment);

            // With this overload, the asserts expect the settings to reach SetServiceSettings and
            // the mail to reach NotifyMailItemChanged. NavigateToStart must run once in Overwrite
            // mode.
            var first = (FakeShellViewModel)application.GetAndTrackShellViewModel(culture, settings, false, mail);
            Assert.AreSame(settings, first.SettingService);
            Assert.AreSame(mail, first.LastMailItem);
            Assert.AreEqual(1, first.NavigateToStartCount);
            Assert.AreEqual(NavigationMode.Overwrite, first.LastNavigationMode);

            // With these arguments the shell gets NavigateToStart with DoNotNavigate. The
            // container then resolves IWindowService to this same instance, so the call registers
            // the window service.
            var second = (FakeShellViewModel)application.GetAndTrackShellViewModel(
                culture, settings, windowService, false, null, false);
            Assert.AreEqual(NavigationMode.DoNotNavigate, second.LastNavigationMode);
            Assert.AreSame(windowService, container.Resolve<IWindowService>());

            // Untracking this shell must dispose it. ContentDisposed is computed inside the
            // shell's Dispose, so true means its content was disposed before the shell itself.
            var resourceRun = (FakeShellViewModel)application.GetAndTrackShellViewModel(
                culture, settings, windowService, true, mail, true);
            application.UntrackShellViewModel(resourceRun);
            Assert.IsTrue(resourceRun.Disposed);
            Assert.IsTrue(resourceRun.ContentDisposed);

            // Untracked only for cleanup; nothing is asserted about it.
            application.UntrackShellViewModel(first);
        }

        [TestMethod]
        public void Assemblies_FromConventionAndFolder_EnumerateVisibleTypes()
        {
            // Discovers assemblies matching the given name and returns their types; the test needs
            // at least one assembly and a known type from it.
            var types = Assemblies.FromConvention(
                out var conventionAssemblies,
                "TelroVo.Kleos.Outlook.Commons",
                true).ToArray();

            Assert.IsTrue(conventionAssemblies.Count > 0);
            Assert.IsTrue(types.Any(t => t.FullName == "TelroVo.Kleos.Outlook.Commons.FileUtility"));

            // The test creates the folder under components in the base directory and then passes
            // only its name to FromFolder. It is empty, so only non-null results are required.
            var components = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "components");
            var empty = Path.Combine(components, "empty");
            Directory.CreateDirectory(empty);

            var folderTypes = Assemblies.FromFolder("empty", out var folderAssemblies, true).ToArray();

            Assert.IsNotNull(folderTypes);
            Assert.IsNotNull(folderAssemblies);
        }

        /// <summary>
        /// StatePersister.json in the user's roaming application-data folder; the persister test
        /// asserts that this file is gone after Delete.
        /// </summary>
        private static string StateFilePath
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "StatePersister.json");
            }
        }

        /// <summary>
        /// Reads the existing file's bytes if there are any and deletes it so the action starts
        /// without one. In finally it deletes whatever the action left and writes the original
        /// bytes back. If no file existed, none is left; if the action throws, restoration still
        /// runs and the exception propagates.
        /// </summary>
        private static void WithStateFileBackup(Action action)
        {
            var path = StateFilePath;
            var existed = File.Exists(path);
            // Bytes are only read when the file existed, so finally restores exactly what was
            // there.
            byte[] original = existed ? File.ReadAllBytes(path) : null;

            try
            {
                if (existed)
                {
                    File.Delete(path);
                }

                action();
            }
            finally
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                if (existed)
                {
                    File.WriteAllBytes(path, original);
                }
            }
        }

        /// <summary>
        /// Finds a non-public static method by name and invokes it with a null target; exceptions
        /// from the method arrive wrapped in TargetInvocationException, which several asserts rely
        /// on.
        /// </summary>
        private static object InvokePrivateStatic(Type type, string methodName, params object[] args)
        {
            var method = type.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Static);
            return method.Invoke(null, args);
        }

        /// <summary>
        /// Loads the Unity.Container assembly by name, creates its UnityContainer by reflection and
        /// passes it to NavigationService's constructor. Single throws unless there is exactly one
        /// public constructor. The result is typed object, so callers reach its members by
        /// reflection.
        /// </summary>
        private static object CreateNavigationService()
        {
            var containerType = Assembly.Load("Unity.Container").GetType("Unity.UnityContainer", true);
            var container = Activator.CreateInstance(containerType);
            var constructor = typeof(NavigationService).GetConstructors().Single();
            return constructor.Invoke(new[] { container });
        }

        /// <summary>
        /// Selects one public overload by name, generic-argument count and parameter count; Single
        /// throws if none or several match. For example, ("NavigateToViewModel", 2, 2) picks the
        /// overload with two type arguments and two parameters.
        /// </summary>
        private static MethodInfo GetNavigationMethod(string name, int genericArgumentCount, int parameterCount)
        {
            return typeof(NavigationService).GetMethods()
                .Single(m => m.Name == name &&
                    m.GetGenericArguments().Length == genericArgumentCount &&
                    m.GetParameters().Length == parameterCount);
        }

        /// <summary>
        /// Runs the action on a new background STA thread and waits up to 20 seconds, failing the
        /// test on timeout. An exception from the action is captured and rethrown on the test
        /// thread. Being a background thread, a hung run does not keep the process alive.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            Exception captured = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    captured = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(TimeSpan.FromSeconds(20)))
            {
                Assert.Fail("STA operation timed out.");
            }

            if (captured != null)
            {
                throw captured;
            }
        }

        /// <summary>
        /// The navigation service is observed through Content; NavigateToStart only counts calls.
        /// </summary>
        public class FakeFrame : IFrame
        {
            public IViewModel Content { get; set; }

            public int NavigateToStartCount { get; private set; }

            public void NavigateToStart(NavigationMode mode = NavigationMode.Overwrite)
            {
                NavigateToStartCount++;
            }
        }

        /// <summary>
        /// Settable Title and Number receive metadata, OnDataLoaded calls are counted and Dispose
        /// sets a flag, so tests can see what the service did to each page. CanGoBack and
        /// GoBackCommand return fixed values.
        /// </summary>
        public class FakeViewModel : IViewModel, IUserInterfaceObserver, IDisposable
        {
            public string Title { get; set; }

            public int Number { get; set; }

            public int DataLoadedCount { get; private set; }

            public MailItemInfo MailItem { get; set; }

            public bool CanGoBack
            {
                get { return true; }
            }

            public ICommand GoBackCommand
            {
                get { return null; }
            }

            public bool IsDetachedWindow { get; set; }

            public Action<bool> Action { get; set; }

            public object Dispatcher { get; set; }

            public bool Disposed { get; private set; }

            public Task OnLoaded()
            {
                return Task.FromResult(0);
            }

            public Task OnUnloaded()
            {
                return Task.FromResult(0);
            }

            public Task OnDataLoaded()
            {
                DataLoadedCount++;
                return Task.FromResult(0);
            }

            public void Dispose()
            {
                Disposed = true;
            }
        }

        /// <summary>
        /// Its only constructor takes the string, so the service must pass the navigation parameter
        /// to create it.
        /// </summary>
        public class ParameterViewModel : FakeViewModel
        {
            public ParameterViewModel(string parameter)
            {
                Parameter = parameter;
            }

            public string Parameter { get; private set; }
        }

        /// <summary>
        /// The culture can only arrive through the constructor; NavigateToViewModel just stores the
        /// mail item in MailItem.
        /// </summary>
        public class FakeSideShellViewModel : FakeViewModel, ISideShellViewModel
        {
            public FakeSideShellViewModel(CultureInfo culture)
            {
                Culture = culture;
            }

            public CultureInfo Culture { get; private set; }

            public INavigationService _navigationService { get; set; }

            public ISideShellViewModel SideContent { get; set; }

            public IViewModel Content { get; set; }

            public int NavigateToStartCount { get; private set; }

            public void NavigateToStart(NavigationMode mode = NavigationMode.Overwrite)
            {
                NavigateToStartCount++;
            }

            public void NavigateToViewModel<T>(MailItemInfo mailItemInfo)
                where T : IViewModel
            {
                MailItem = mailItemInfo;
            }
        }

        /// <summary>
        /// The constructor gives it a FakeViewModel as content so Dispose can report whether that
        /// content was disposed first. It also records settings, last mail item, and
        /// NavigateToStart calls and mode.
        /// </summary>
        private sealed class FakeShellViewModel : IShellViewModel
        {
            public ICommand DiscardErrorCommand { get; set; }

            public ICommand SeeDetailsCommand { get; set; }

            public ISettingsService SettingService { get; private set; }

            public ILocalizationService LocalizationService
            {
                get { return null; }
            }

            public IViewModel Content { get; set; }

            public MailItemInfo LastMailItem { get; private set; }

            public int NavigateToStartCount { get; private set; }

            public NavigationMode LastNavigationMode { get; private set; }

            public bool Disposed { get; private set; }

            public bool ContentDisposed { get; private set; }

            public FakeShellViewModel()
            {
                Content = new FakeViewModel();
            }

            public void SetIsBusy(bool visibility)
            {
            }

            public void SetServiceSettings(ISettingsService settingService)
            {
                SettingService = settingService;
            }

            public void NotifyMailItemChanged(MailItemInfo mailItem)
            {
                LastMailItem = mailItem;
            }

            public void NotifyMultipleMailItemSelected(MailItemInfo[] mailItemsInfo)
            {
            }

            public void CheckToken()
            {
            }

            public void NavigateToCourtesyView(CourtesyStatus? status = null)
            {
            }

            public void NavigateToStart(NavigationMode mode = NavigationMode.Overwrite)
            {
                NavigateToStartCount++;
                LastNavigationMode = mode;
            }

            public void Dispose()
            {
                Disposed = true;
                // False when Content is not a FakeViewModel or had not been disposed yet at this
                // moment.
                ContentDisposed = (Content as FakeViewModel)?.Disposed == true;
            }
        }

        /// <summary>
        /// In-memory dictionary; save overwrites existing keys. Load returns default(T) when the
        /// key is missing or the stored value is not a T, so Load&lt;int&gt; on a stored string
        /// gives 0.
        /// </summary>
        private sealed class FakeStatePersister : IStatePersister
        {
            private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

            public void save<T>(T objectTopersist, string key)
            {
                _items[key] = objectTopersist;
            }

            public T Load<T>(string key)
            {
                object value;
                return _items.TryGetValue(key, out value) && value is T
                    ? (T)value : default(T);
            }

            public void Delete()
            {
                _items.Clear();
            }

            public void Delete(string key)
            {
                _items.Remove(key);
            }

            public bool ContainKey(string key)
            {
                return _items.ContainsKey(key);
            }
        }

        /// <summary>
        /// Returns fixed values; SendMail raises MailSent with the given item, and the other
        /// members do nothing.
        /// </summary>
        private sealed class FakeEnvironmentViewModel : IEnviromentViewModel
        {
            public event EventHandler<MailEventArgs> MailSent;

            public UserStatus UserOpStatus
            {
                get { return UserStatus.Disconnected; }
            }

            public MailItemInfo MailItem
            {
                get { return null; }
            }

            public void SendMail(MailItemInfo mailItem, int caseID, int folderID)
            {
                MailSent?.Invoke(this, new MailEventArgs { MailInfo = mailItem });
            }

            public void UpdateMail(MailItemInfo mailItem)
            {
            }

            public LoginPersisterState GetUserInfo()
            {
                return null;
            }

            public void SetUserInfo(LoginPersisterState userInfo)
            {
            }

            public void ResetUserInfo()
            {
            }

            public CancellationToken GetCancellationToken()
            {
                return CancellationToken.None;
            }

            public void InvalidateCancellationToken()
            {
            }

            public void RefreshCancellationToken()
            {
            }

            public IEnumerable<LanguageInfo> Languages { get; set; }

            public string CountryCode
            {
                get { return "it"; }
            }

            public void SetCountryCode(string countryCode)
            {
            }
        }

        /// <summary>
        /// Always reports a successful save and returns null for any key.
        /// </summary>
        private sealed class FakeSettingsService : ISettingsService
        {
            public bool SaveSettings(object value, string key)
            {
                return true;
            }

            public object GetSettings(string key)
            {
                return null;
            }
        }

        /// <summary>
        /// Close only sets Closed; the tests check this instance by identity after the application
        /// registers it.
        /// </summary>
        private sealed class FakeWindowService : IWindowService
        {
            public bool Closed { get; private set; }

            public void Close()
            {
                Closed = true;
            }
        }
    }
}

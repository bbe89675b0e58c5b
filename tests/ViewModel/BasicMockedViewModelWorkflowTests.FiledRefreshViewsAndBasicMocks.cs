/*
 * Exercises a filed-mail view model, folder drag-and-drop, attachment import and a few WPF views
 * against small in-memory fakes. Each test body runs through RunOnSta, which starts a dedicated
 * STA thread, blocks on the async body, shuts that thread's dispatcher down and rethrows any
 * failure as an assertion failure. A single BasicMocks instance per test is shared by every view
 * model the test builds, so changing a fake's data between constructions steers the next view
 * model down a different branch. SpinUntil and the dispatcher helpers let assertions wait for work
 * that completes after a call returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Localizations;
using TelroVo.Kleos.Outlook.ViewModel;

namespace AddIn_Test_Project.Tests.ViewModel
{
    public partial class BasicMockedViewModelWorkflowTests
    {
        [TestMethod]
        [TestCategory("Windows")]
        public void FiledRefreshSearchFoldersAndAttachmentImportUseBasicMocks()
        {
            RunOnSta(async () =>
            {
                // One set of fakes serves all four scenarios below, so the navigation log and the
                // case list carry over unless they are reset explicitly.
                var mocks = new BasicMocks();
                // The same broker instance is passed in both broker positions of the constructor.
                var viewModel = new FiledViewModel(mocks.Environment, mocks.Broker, mocks.Cases, mocks.Folders, mocks.Mail, mocks.State, mocks.Navigation, mocks.Localization, mocks.Settings, mocks.Broker);
                viewModel.MailItem = Samples.MailItem();

                // First scenario: with FileAgain set, the assertions expect OnDataLoaded to clear
                // the flag and leave DocumentId at 0.
                viewModel.FileAgain = true;
                await viewModel.OnDataLoaded();

                Assert.IsFalse(viewModel.FileAgain);
                Assert.AreEqual(0, viewModel.MailItem.DocumentId);

                // Second scenario: the case service returns nothing, and the test expects CaseID
                // to stay 0 and a navigation to the case search. Contains is used because
                // navigations with a parameter are logged as "Name:mode", not just the type name.
                mocks.Cases.Cases = Enumerable.Empty<CaseInfo>();
                viewModel = new FiledViewModel(mocks.Environment, mocks.Broker, mocks.Cases, mocks.Folders, mocks.Mail, mocks.State, mocks.Navigation, mocks.Localization, mocks.Settings, mocks.Broker);
                viewModel.MailItem = Samples.MailItem();
                await viewModel.OnDataLoaded();
                Assert.AreEqual(0, viewModel.MailItem.CaseID);
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("ISearchCasesViewModel")));

                // The log is cleared so the next navigation check only sees what the third
                // scenario produced.
                mocks.Navigation.Navigations.Clear();
                // Case 8 is marked as already holding this mail as document 888; both numbers are
                // expected to end up on the mail item.
                var alreadySavedCase = Samples.CaseInfo(8);
                alreadySavedCase.IsMailAlreadySaved = true;
                alreadySavedCase.DocumentIdMailSaved = 888;
                mocks.Cases.Cases = new[] { alreadySavedCase };
                viewModel = new FiledViewModel(mocks.Environment, mocks.Broker, mocks.Cases, mocks.Folders, mocks.Mail, mocks.State, mocks.Navigation, mocks.Localization, mocks.Settings, mocks.Broker);
                viewModel.MailItem = Samples.MailItem();
                await viewModel.OnDataLoaded();
                Assert.AreEqual(888, viewModel.MailItem.DocumentId);
                Assert.AreEqual(8, viewModel.MailItem.CaseID);
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IMenuViewModel")));

                // Fourth scenario uses two cases so the folder list has distinct first and last
                // entries to drag between.
                mocks.Cases.Cases = new[] { Samples.CaseInfo(1), Samples.CaseInfo(2) };
                var folders = new SearchFoldersViewModel(mocks.Broker, mocks.State, mocks.Navigation, mocks.Localization, mocks.Folders, mocks.Options, mocks.Environment, Samples.MailItem())
                {
                    CaseVM = Samples.CaseViewModel()
                };
                // The dispatcher is attached before OnLoaded, so the view model has this STA
                // thread's dispatcher from the first call onward.
                AttachDispatcher(folders);
                await folders.OnLoaded();
                await folders.OnDataLoaded();
                // The last folder is dropped onto the first. SpinUntil gives the move up to five
                // seconds to show up as a child with the source's ID before the parent link is
                // checked.
                var source = folders.Folders.Last();
                var target = folders.Folders.First();
                folders.DroppingFolderCommand.Execute(new MockDroppingElement(source, target));
                SpinUntil(() => target.Children.Cast<FolderViewModel>().Any(x => x.ID == source.ID));
                Assert.IsTrue(target.Children.Cast<FolderViewModel>().Any(x => x.Parent == target));

                // The "N" format gives 32 hex digits with no hyphens, so each run gets its own
                // temp file name.
                var importFile = Path.Combine(Path.GetTempPath(), "kfo-import-" + Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(importFile, "document");
                var mail = Samples.MailItem();
                // User properties are name/value tuples; the import is expected to delete the
                // listed file and remove both properties from the mail.
                mail.UserProperties.Add(Tuple.Create<string, object>("KleosDocTitles", "Imported.txt"));
                mail.UserProperties.Add(Tuple.Create<string, object>("KleosDocFileNames", importFile));
                // The environment fake fills two constructor positions here.
                var searchCases = new SearchCasesViewModel(mocks.Broker, mocks.Environment, mocks.Cases, mocks.State, mocks.Navigation, mocks.Localization, mocks.Environment, mocks.Attachments);
                searchCases.MailItem = mail;
                await searchCases.OnDataLoaded();
                Assert.IsFalse(File.Exists(importFile));
                Assert.IsFalse(mail.UserProperties.Any(x => x.Item1 == "KleosDocTitles"));
                Assert.IsFalse(mail.UserProperties.Any(x => x.Item1 == "KleosDocFileNames"));
            });
        }

        [TestMethod]
        [TestCategory("Windows")]
        public void SimpleViewsAndUserControls_ConstructWithBasicMocks()
        {
            RunOnSta(async () =>
            {
                // WPF elements must be created on an STA thread. The test only checks that these
                // constructors run without throwing.
                var elements = new FrameworkElement[]
                {
                    new TelroVo.Kleos.Outlook.View.SearchFolders(),
                    new TelroVo.Kleos.Outlook.View.SearchCases(),
                    new TelroVo.Kleos.Outlook.View.NewMail(),
                    new TelroVo.Kleos.Outlook.View.NewMailFiled(),
                };

                foreach (var element in elements)
                {
                    Assert.IsNotNull(element);
                    element.DataContext = null;
                }
                // Completes synchronously; it exists only so the lambda matches Func<Task>.
                await Task.CompletedTask;
            });
        }

        /// <summary>
        /// Gives the observer the dispatcher of the calling thread, which
        /// Dispatcher.CurrentDispatcher creates on first access if the thread has none yet.
        /// </summary>
        private static void AttachDispatcher(IUserInterfaceObserver observer)
        {
            observer.Dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Replaces every entry in Boxes with one case view model for sample case 1 in the first
        /// sample folder, passing null as the first constructor argument.
        /// </summary>
        private static void SeedNewMailCase(NewMailViewModel viewModel, BasicMocks mocks)
        {
            var folder = Samples.Folders().First();
            viewModel.Boxes.Clear();
            viewModel.Boxes.Add(new CaseViewModel(null, Samples.CaseInfo(1), folder, false, mocks.Localization, mocks.Broker));
        }

        /// <summary>
        /// Runs a nested frame that ends from a Background-priority callback, so work already
        /// queued at that priority or higher runs before it returns.
        /// </summary>
        private static void DrainDispatcher()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Runs the dispatcher loop for about the given number of milliseconds. The timer stops
        /// itself on its first tick, so the frame exits exactly once.
        /// </summary>
        private static void PumpDispatcher(int milliseconds)
        {
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                frame.Continue = false;
            };
            timer.Start();
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Runs an async test body on a new STA thread and waits for it. Any exception becomes an
        /// AssertFailedException on the test runner's thread.
        /// </summary>
        private static void RunOnSta(Func<Task> action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // GetResult blocks this thread until the task ends and rethrows its exception
                    // directly rather than wrapped in an AggregateException.
                    action().GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    // Runs in finally, so the thread's dispatcher is shut down whether the body
                    // passed or failed.
                    Dispatcher.CurrentDispatcher.InvokeShutdown();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join completes before error is read, so the value written on the worker thread is
            // visible here.
            thread.Join();
            if (error != null)
            {
                // ToString keeps the inner exception's type, message and stack trace in the
                // failure text.
                throw new AssertFailedException(error.ToString());
            }
        }

        /// <summary>
        /// Polls every 10 ms for up to five seconds, then checks the condition once more so that a
        /// timeout fails the test.
        /// </summary>
        private static void SpinUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(10);
            }
            Assert.IsTrue(condition());
        }

        /// <summary>
        /// Creates every fake at construction; Environment is built from three of them and
        /// preloaded with a sample login and mail.
        /// </summary>
        private sealed class BasicMocks
        {
            public readonly MockMessageBroker Broker = new MockMessageBroker();
            public readonly MockNavigationService Navigation = new MockNavigationService();
            public readonly MockLocalizationService Localization = new MockLocalizationService();
            public readonly MockStatePersister State = new MockStatePersister();
            public readonly MockSettingsService Settings = new MockSettingsService();
            public readonly MockTokenDataStore TokenStore = new MockTokenDataStore();
            public readonly MockLoginService Login = new MockLoginService();
            public readonly MockFolderService Folders = new MockFolderService();
            public readonly MockOptionService Options = new MockOptionService();
            public readonly MockCasesService Cases = new MockCasesService();
            public readonly MockRecipientsService Recipients = new MockRecipientsService();
            public readonly MockMailService Mail = new MockMailService();
            public readonly MockMailPatternService MailPatterns = new MockMailPatternService();
            public readonly MockFollowUpService FollowUps = new MockFollowUpService();
            public readonly MockTimesheetService Timesheets = new MockTimesheetService();
            public readonly MockActivityService Activities = new MockActivityService();
            public readonly MockAttachmentsService Attachments = new MockAttachmentsService();
            public readonly EnviromentViewModel Environment;

            public BasicMocks()
            {
                Environment = new EnviromentViewModel(State, Broker, TokenStore);
                Environment.SetUserInfo(Samples.LoginState());
                Environment.UpdateMail(Samples.MailItem());
            }
        }

        /// <summary>
        /// Keeps handlers by the pair of type arguments, so T acts only as a routing key and a
        /// handler fires only for a Publish with the same T and Y.
        /// </summary>
        private sealed class MockMessageBroker : IMessageBroker
        {
            private readonly Dictionary<Tuple<Type, Type>, List<Delegate>> _subscriptions = new Dictionary<Tuple<Type, Type>, List<Delegate>>();

            public void Publish<T, Y>(Y value)
            {
                List<Delegate> subscriptions;
                if (_subscriptions.TryGetValue(Tuple.Create(typeof(T), typeof(Y)), out subscriptions))
                {
                    // A snapshot is iterated so handlers can subscribe or unsubscribe during
                    // Publish without breaking the loop. The cast holds because a handler is only
                    // stored under a key whose Y matches its Action type.
                    foreach (var action in subscriptions.ToArray())
                    {
                        ((Action<Y>)action)(value);
                    }
                }
            }

            public IDisposable Subscribe<T, Y>(Action<Y> action)
            {
                var key = Tuple.Create(typeof(T), typeof(Y));
                List<Delegate> subscriptions;
                if (!_subscriptions.TryGetValue(key, out subscriptions))
                {
                    subscriptions = new List<Delegate>();
                    _subscriptions[key] = subscriptions;
                }
                subscriptions.Add(action);
                // Disposing the token removes this delegate; List.Remove drops one match per call,
                // so a handler subscribed twice needs two disposals.
                return new Subscription(() => UnSubscribe<T, Y>(action));
            }

            public void UnSubscribe<T, Y>(Action<Y> action)
            {
                List<Delegate> subscriptions;
                if (_subscriptions.TryGetValue(Tuple.Create(typeof(T), typeof(Y)), out subscriptions))
                {
                    // An unknown key or a delegate that is not present is ignored.
                    subscriptions.Remove(action);
                }
            }
        }

        private sealed class Subscription : IDisposable
        {
            private readonly Action _dispose;
            public Subscription(Action dispose) { _dispose = dispose; }
            public void Dispose() { _dispose(); }
        }

        private sealed class MockNavigationService : INavigationService
        {
            /// <summary>
            /// Navigation log in call order: a plain type name, "Name:mode" for parameterised
            /// navigation, or the words Back and Clear.
            /// </summary>
            public readonly List<string> Navigations = new List<string>();
            /// <summary>
            /// The values of the last navigation to each view model, by the view model's type name.
            /// </summary>
            public readonly Dictionary<string, IDictionary<string, object>> Parameters = new Dictionary<string, IDictionary<string, object>>();
            public ISideShellViewModel SideShell { get; set; }
            public IViewModel Current { get; private set; }
            public bool CanGoBack { get; set; } = true;
            public void Initialize(IFrame frame) { }
            public void NavigateToViewModel<T>() where T : IViewModel { Navigations.Add(typeof(T).Name); }
            public void NavigateToViewModel<T, Y>(Y parameter, NavigationMode navigationMode) where T : IViewModel where Y : class
            {
                Navigations.Add(typeof(T).Name + ":" + navigationMode);
                // Overwrites any earlier entry for that view model; a parameter that is not a
                // string-to-object dictionary is stored as null.
                Parameters[typeof(T).Name] = parameter as IDictionary<string, object>;
            }
            /// <summary>
            /// Returns the configured side shell only when it is of the requested type, otherwise
            /// default.
            /// </summary>
            public T GetSideShellViewModel<T>(CultureInfo cultureInfo) where T : ISideShellViewModel { return SideShell is T ? (T)SideShell : default(T); }
            public void Back() { Navigations.Add("Back"); }
            public void Clear() { Navigations.Add("Clear"); }
        }

        private sealed class MockLocalizationService : ILocalizationService
        {
            public Dictionary<string, string> Resources { get; } = new Dictionary<string, string>();
            public CultureInfo CultureInfo { get; private set; } = CultureInfo.InvariantCulture;
            public IEnumerable<LanguageInfo> Languages { get; set; } = new[] { Samples.LanguageInfo() };
            /// <summary>
            /// Returns the fallback, or the path itself when no fallback is given, so assertions
            /// can compare against resource keys.
            /// </summary>
            public string LocalizedString(string path, string fallbackValue = null) { return fallbackValue ?? path; }
            public string GetLocalizedValue(string localizeValue) { return localizeValue; }
            public string SetLocalizedValue(string multiLangString, string value) { return value; }
            /// <summary>
            /// A null culture falls back to the invariant culture.
            /// </summary>
            public void Initialize(CultureInfo cultureInfo) { CultureInfo = cultureInfo ?? CultureInfo.InvariantCulture; }
            public string InitializeMultistring(string simpleValue) { return simpleValue; }
        }

        private sealed class MockStatePersister : IStatePersister
        {
            private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

            public MockStatePersister()
            {
                // Preloaded with a sample login under "ILoginViewModel", so loading that key
                // succeeds without a login step.
                _items["ILoginViewModel"] = Samples.LoginState();
            }

            public void save<T>(T objectTopersist, string key) { _items[key] = objectTopersist; }
            /// <summary>
            /// Returns default when the key is missing or the stored value is not a T.
            /// </summary>
            public T Load<T>(string key) { object value; return _items.TryGetValue(key, out value) && value is T ? (T)value : default(T); }
            /// <summary>
            /// Clears everything, including the preloaded login state.
            /// </summary>
            public void Delete() { _items.Clear(); }
            public void Delete(string key) { _items.Remove(key); }
            public bool ContainKey(string key) { return _items.ContainsKey(key); }
        }
    }
}

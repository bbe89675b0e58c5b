using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelroVo.Kleos.Outlook.Commons.Views.Controls;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace AddIn_Test_Project.Tests.CommonsViews
{
    /// <summary>
    /// Tests for <see cref="CustomContentPresenter"/>.
    ///
    /// Must run on STA — WPF dependency properties, ContentPresenter instances,
    /// and Dispatcher-driven lifecycle dispatch all require STA. MSTest's TestMethod
    /// is MTA by default, so every test that touches WPF internals is wrapped in
    /// <see cref="RunOnSta"/>.
    ///
    /// Behaviours under test:
    ///   1. Content changed callback calls OnLoaded on a new observer using the Dispatcher.
    ///   2. Content changed callback calls OnUnloaded on the outgoing observer using the Dispatcher.
    ///   3. ContentChanged event is raised exactly once per Content assignment.
    ///   4. Dispatcher is assigned to the new observer before OnLoaded is invoked.
    ///   5. No subscribers → no exception, OnLoaded still fires.
    ///   6. Non-observer Content is tolerated — Dispatcher / lifecycle are skipped, event still fires.
    ///   7. Replacing one observer with another fires OnUnloaded on the old one AND OnLoaded on the new one.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class CustomContentPresenterTests
    {
        /// <summary>
        /// Runs an async test body on a fresh STA thread that owns its own Dispatcher, and blocks
        /// the MSTest thread until that body finishes. An exception from the body is rethrown on
        /// the calling thread so MSTest reports it as a failure.
        /// </summary>
        private static void RunOnSta(Func<Task> action)
        {
            Exception captured = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // Install the WPF synchronization context so the Dispatcher posts
                    // continuations back to this STA pump, not the MSTest threadpool.
                    var dispatcher = Dispatcher.CurrentDispatcher;
                    SynchronizationContext.SetSynchronizationContext(
                        new DispatcherSynchronizationContext(dispatcher));

                    // The nested frame keeps the STA thread pumping messages until the test task
                    // completes. Awaits inside the body resume through this pump, so returning
                    // before then would drop them.
                    var frame = new DispatcherFrame();
                    Task task = null;
                    // The body is queued rather than called directly so that it starts only once
                    // PushFrame is pumping. Its synchronous part then runs inside the frame, and
                    // TaskScheduler.FromCurrentSynchronizationContext sees the Dispatcher context.
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        task = action();
                        // Leaving the frame is tied to completion of any kind, success, fault or
                        // cancellation, so a failing body still stops the pump instead of hanging
                        // until the timeout.
                        task.ContinueWith(_ => frame.Continue = false,
                            TaskScheduler.FromCurrentSynchronizationContext());
                    }));
                    Dispatcher.PushFrame(frame);

                    // Surface any exception thrown inside the async test body.
                    task?.GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    captured = ex;
                }
                finally
                {
                    // Shutting down the Dispatcher ends this thread's message loop and releases
                    // its resources. Without it, every test would leave a live Dispatcher behind.
                    Dispatcher.CurrentDispatcher.InvokeShutdown();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread cannot keep the test host process alive if it is still running
            // after the timeout below.
            thread.IsBackground = true;
            thread.Start();
            // The join is capped at 30 seconds so that a body that never completes fails the test
            // instead of blocking the run.
            if (!thread.Join(TimeSpan.FromSeconds(30)))
                Assert.Fail("STA test thread timed out.");

            if (captured != null)
                throw captured;
        }

        /// <summary>
        /// Pumps the current thread's Dispatcher until condition holds or timeout passes. It
        /// returns silently on timeout, so the asserts that follow are what report a missed
        /// lifecycle call. It must be called on the STA thread set up by RunOnSta.
        /// </summary>
        private static void PumpUntil(Func<bool> condition, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < deadline && !condition())
            {
                // A synchronous Invoke at Background priority returns only after every queued item
                // of higher priority has run. This lets the presenter's Dispatcher-posted OnLoaded
                // and OnUnloaded calls execute.
                Dispatcher.CurrentDispatcher.Invoke(() => { }, DispatcherPriority.Background);
                Thread.Sleep(5);
            }
        }

        // -----------------------------------------------------------------
        // Constructor + type infrastructure
        // -----------------------------------------------------------------

        [TestMethod]
        public void CustomContentPresenter_DerivesFromContentPresenter()
        {
            Assert.IsTrue(typeof(ContentPresenter).IsAssignableFrom(typeof(CustomContentPresenter)));
        }

        [TestMethod]
        public void CustomContentPresenter_HasParameterlessPublicConstructor()
        {
            RunOnSta(() =>
            {
                var presenter = new CustomContentPresenter();
                Assert.IsNotNull(presenter);
                Assert.IsNull(presenter.Content);
                return Task.CompletedTask;
            });
        }

        [TestMethod]
        public void ContentChanged_EventIsDeclared()
        {
            EventInfo evt = typeof(CustomContentPresenter).GetEvent(nameof(CustomContentPresenter.ContentChanged));
            Assert.IsNotNull(evt, "ContentChanged event must be declared.");
            Assert.AreEqual(typeof(DependencyPropertyChangedEventHandler), evt.EventHandlerType);
        }

        [TestMethod]
        public void ContentProperty_HasOverriddenMetadataWithCallback()
        {
            RunOnSta(() =>
            {
                // The metadata is looked up for the derived type. Asking for ContentPresenter's
                // own metadata would not show the override registered by CustomContentPresenter.
                var metadata = ContentPresenter.ContentProperty.GetMetadata(typeof(CustomContentPresenter));
                Assert.IsNotNull(metadata);
                Assert.IsNotNull(metadata.PropertyChangedCallback,
                    "Overridden metadata should provide a PropertyChangedCallback.");
                return Task.CompletedTask;
            });
        }

        // -----------------------------------------------------------------
        // Lifecycle dispatch on Content change
        // -----------------------------------------------------------------

        [TestMethod]
        public void Content_SetToObserver_RaisesOnLoaded_AndContentChanged()
        {
            RunOnSta(async () =>
            {
                var presenter = new CustomContentPresenter();
                var observer = new FakeObserver();

                int contentChangedCount = 0;
                object lastNew = null;
                object lastOld = null;

                presenter.ContentChanged += (s, e) =>
                {
                    contentChangedCount++;
                    lastNew = e.NewValue;
                    lastOld = e.OldValue;
                };

                // Lifecycle calls are posted through the Dispatcher, so OnLoaded has not
                // necessarily run when this assignment returns. That is why each test pumps before
                // it asserts.
                presenter.Content = observer;

                // Pump the dispatcher until OnLoaded has been invoked (or timeout).
                PumpUntil(() => contentChangedCount > 0 && observer.OnLoadedCalls > 0,
                          TimeSpan.FromSeconds(5));

                // Yield once more so any pending dispatcher continuation can run
                // before we assert counts.
                await Task.Yield();

                Assert.AreEqual(1, observer.OnLoadedCalls,
                    "OnLoaded should fire exactly once when an observer becomes Content.");
                Assert.AreEqual(0, observer.OnUnloadedCalls);
                Assert.AreEqual(1, contentChangedCount, "ContentChanged should fire exactly once.");
                Assert.AreSame(observer, lastNew);
                Assert.IsNull(lastOld);
                Assert.IsNotNull(observer.Dispatcher, "The new observer should receive the WPF Dispatcher.");
                Assert.AreSame(presenter.Dispatcher, observer.Dispatcher);
                // DispatcherSeenOnLoaded is a snapshot taken inside OnLoaded. If it equals
                // presenter.Dispatcher, the assignment happened first; assigning after OnLoaded
                // would leave it null.
                Assert.AreSame(presenter.Dispatcher, observer.DispatcherSeenOnLoaded,
                    "Dispatcher must be assigned BEFORE OnLoaded is invoked.");
            });
        }

        [TestMethod]
        public void Content_ReplacedWithAnotherObserver_FiresOnUnloadedThenOnLoaded()
        {
            RunOnSta(async () =>
            {
                var presenter = new CustomContentPresenter();
                var first = new FakeObserver();
                var second = new FakeObserver();

                int contentChangedCount = 0;
                presenter.ContentChanged += (s, e) => contentChangedCount++;

                presenter.Content = first;
                PumpUntil(() => first.OnLoadedCalls > 0 && contentChangedCount > 0,
                          TimeSpan.FromSeconds(5));
                // This checks the first observer is fully loaded before the swap, so the counts
                // asserted below reflect only the replacement.
                Assert.AreEqual(1, first.OnLoadedCalls);

                presenter.Content = second;
                // Here contentChangedCount > 1 waits for the second ContentChanged event. Counting
                // 1 would already be satisfied by the first assignment.
                PumpUntil(() => first.OnUnloadedCalls > 0 && second.OnLoadedCalls > 0 && contentChangedCount > 1,
                          TimeSpan.FromSeconds(5));

                // Yield so any pending dispatcher continuation settles before asserting.
                await Task.Yield();

                Assert.AreEqual(1, first.OnUnloadedCalls, "Outgoing observer should receive OnUnloaded exactly once.");
                Assert.AreEqual(1, second.OnLoadedCalls, "Incoming observer should receive OnLoaded exactly once.");
                Assert.AreEqual(2, contentChangedCount);
                Assert.AreSame(presenter.Dispatcher, second.Dispatcher);
            });
        }

        [TestMethod]
        public void Content_ReplacedWithNonObserverValue_StillFiresContentChanged()
        {
            RunOnSta(async () =>
            {
                var presenter = new CustomContentPresenter();
                var observer = new FakeObserver();

                int contentChangedCount = 0;
                object lastNew = null;
                presenter.ContentChanged += (s, e) => { contentChangedCount++; lastNew = e.NewValue; };

                presenter.Content = observer;
                PumpUntil(() => observer.OnLoadedCalls > 0, TimeSpan.FromSeconds(5));

                // Setting a string still counts as a Content change. The outgoing observer is
                // unloaded even though the new value gets no lifecycle call.
                presenter.Content = "plain string";
                PumpUntil(() => observer.OnUnloadedCalls > 0 && contentChangedCount >= 2,
                          TimeSpan.FromSeconds(5));

                // Yield so any pending dispatcher continuation has settled.
                await Task.Yield();

                Assert.AreEqual(1, observer.OnUnloadedCalls, "Outgoing observer should receive OnUnloaded.");
                Assert.AreEqual(2, contentChangedCount);
                Assert.AreEqual("plain string", lastNew);
            });
        }

        [TestMethod]
        public void Content_SetToNonObserver_FromNonObserver_OnlyRaisesContentChanged()
        {
            RunOnSta(() =>
            {
                var presenter = new CustomContentPresenter();
                int count = 0;
                presenter.ContentChanged += (s, e) => count++;

                presenter.Content = "first";
                // No observer is involved here, so there are no lifecycle calls to wait for. Only
                // the event count shows that the callback ran.
                PumpUntil(() => count >= 1, TimeSpan.FromSeconds(5));

                presenter.Content = "second";
                PumpUntil(() => count >= 2, TimeSpan.FromSeconds(5));

                Assert.AreEqual(2, count, "ContentChanged must fire even when neither old nor new value is an observer.");
                return Task.CompletedTask;
            });
        }

        [TestMethod]
        public void Content_SetToNull_AfterObserver_FiresOnUnloaded()
        {
            RunOnSta(async () =>
            {
                var presenter = new CustomContentPresenter();
                var observer = new FakeObserver();

                int contentChangedCount = 0;
                object lastNew = null;
                presenter.ContentChanged += (s, e) => { contentChangedCount++; lastNew = e.NewValue; };

                presenter.Content = observer;
                PumpUntil(() => observer.OnLoadedCalls > 0, TimeSpan.FromSeconds(5));

                // Setting Content to null is treated as removal. The old observer gets OnUnloaded,
                // and the event reports NewValue as null.
                presenter.Content = null;
                PumpUntil(() => observer.OnUnloadedCalls > 0 && contentChangedCount >= 2,
                          TimeSpan.FromSeconds(5));

                // Yield so any pending dispatcher continuation has settled.
                await Task.Yield();

                Assert.AreEqual(1, observer.OnUnloadedCalls);
                Assert.AreEqual(2, contentChangedCount);
                Assert.IsNull(lastNew);
            });
        }

        [TestMethod]
        public void ContentChanged_IsNotRaised_WhenNoSubscribers()
        {
            RunOnSta(async () =>
            {
                var presenter = new CustomContentPresenter();
                var observer = new FakeObserver();

                // No subscribers — sanity check that the callback path doesn't crash
                // when ContentChanged itself has zero handlers.
                presenter.Content = observer;
                PumpUntil(() => observer.OnLoadedCalls > 0, TimeSpan.FromSeconds(5));
                // Yield so any pending dispatcher continuation has a chance to settle.
                await Task.Yield();
                Assert.AreEqual(1, observer.OnLoadedCalls);
            });
        }

        [TestMethod]
        public void Content_ContentChangedEvent_SenderIsThePresenter()
        {
            RunOnSta(async () =>
            {
                var presenter = new CustomContentPresenter();
                var observer = new FakeObserver();
                object sender = null;
                presenter.ContentChanged += (s, e) => sender = s;

                presenter.Content = observer;
                PumpUntil(() => sender != null, TimeSpan.FromSeconds(5));
                // Yield for any post-OnLoaded continuation to settle.
                await Task.Yield();
                Assert.AreSame(presenter, sender);
            });
        }

        // -----------------------------------------------------------------
        // Test doubles
        // -----------------------------------------------------------------

        /// <summary>
        /// Observer fake that counts lifecycle calls. The Dispatcher property records
        /// what the presenter assigned so tests can assert the assignment happens before
        /// OnLoaded is invoked.
        /// </summary>
        private sealed class FakeObserver : IUserInterfaceObserver
        {
            public int OnLoadedCalls;
            public int OnUnloadedCalls;
            public int OnDataLoadedCalls;

            /// <summary>
            /// This is typed as object to match the interface. The presenter is expected to store
            /// its WPF Dispatcher here.
            /// </summary>
            public object Dispatcher { get; set; }
            public object DispatcherSeenOnLoaded;

            public Task OnLoaded()
            {
                OnLoadedCalls++;
                DispatcherSeenOnLoaded = Dispatcher;
                return Task.CompletedTask;
            }

            public Task OnUnloaded()
            {
                OnUnloadedCalls++;
                return Task.CompletedTask;
            }

            public Task OnDataLoaded()
            {
                OnDataLoadedCalls++;
                return Task.CompletedTask;
            }
        }
    }
}

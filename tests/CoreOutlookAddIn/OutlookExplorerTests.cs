/*
 * Tests an internal Outlook explorer wrapper from another assembly purely through reflection,
 * because its constructor needs a live Outlook Explorer. ClassInit resolves the assembly and two
 * types once into static fields that the tests read. The signature tests only inspect events,
 * fields, properties and methods. The behavioral tests build an instance without running any
 * constructor, plant a CancellationTokenSource in its private field, and then call Token,
 * RefreshToken, Dispose or RaiseInvalidateControl. The event test attaches a handler compiled from
 * an expression tree, because the event-args type is not visible at compile time.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    /// <summary>
    /// Unit tests for the <c>OutlookExplorer</c> class (internal)
    /// in the <c>TelroVo.Core.Outlook.AddIn</c> assembly.
    ///
    /// The class wraps a <c>Microsoft.Office.Interop.Outlook.Explorer</c>,
    /// which makes direct construction through its constructor impossible
    /// outside a running Outlook instance.
    ///
    /// These tests therefore restrict themselves to:
    ///   * reflection-based validation of the class signature (events,
    ///     fields, properties and methods);
    ///   * direct manipulation of the underlying <c>CancellationTokenSource</c>
    ///     through reflection (without creating an instance via its constructor);
    ///   * behavioral tests for <c>RaiseInvalidateControl</c>, driven by
    ///     subscribing to the <c>InvalidateControl</c> event through
    ///     reflection (without instantiating <c>OutlookExplorer</c> itself).
    /// </summary>
    [TestClass]
    public class OutlookExplorerTests
    {
        /// <summary>
        /// These strings must match the target's simple assembly name and the types' full names
        /// exactly, namespace included; a rename in the add-in breaks ClassInit, and with it every
        /// test.
        /// </summary>
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string TypeName = "TelroVo.Core.KleosOutlookAddIn.OutlookExplorer";
        private const string InvalidateEventArgsTypeName = "TelroVo.Core.KleosOutlookAddIn.InvalidateEventArgs";

        /// <summary>
        /// Assigned once in ClassInit before any test runs, then only read; each test depends on
        /// these being non-null.
        /// </summary>
        private static Assembly _addinAssembly;
        private static Type _outlookExplorerType;
        private static Type _invalidateEventArgsType;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            // Assembly.Load throws when the name cannot be resolved, so a missing assembly
            // surfaces as that exception rather than through the assert below.
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly, $"Could not load assembly '{AssemblyName}'.");

            // With throwOnError false a missing type yields null, so the following assert fails
            // with a readable message instead of a TypeLoadException.
            _outlookExplorerType = _addinAssembly.GetType(TypeName, throwOnError: false);
            Assert.IsNotNull(_outlookExplorerType, $"Type '{TypeName}' was not found.");

            _invalidateEventArgsType = _addinAssembly.GetType(InvalidateEventArgsTypeName, throwOnError: false);
            Assert.IsNotNull(_invalidateEventArgsType, $"Type '{InvalidateEventArgsTypeName}' was not found.");
        }

        // ------------------------------------------------------------------
        // Class signature tests
        // ------------------------------------------------------------------

        [TestMethod]
        public void OutlookExplorer_IsInternalSealedNonAbstractClass()
        {
            Assert.IsTrue(_outlookExplorerType.IsClass);
            // For a top-level type, IsPublic being false means internal, which is the
            // accessibility this assert relies on.
            Assert.IsFalse(_outlookExplorerType.IsPublic, "OutlookExplorer should not be public (it is declared internal).");
            Assert.IsFalse(_outlookExplorerType.IsAbstract);
            Assert.IsTrue(_outlookExplorerType.IsSealed);
        }

        [TestMethod]
        public void OutlookExplorer_ImplementsIDisposable()
        {
            // IsAssignableFrom also succeeds when IDisposable comes through a base class, not only
            // when it is declared directly.
            Assert.IsTrue(typeof(IDisposable).IsAssignableFrom(_outlookExplorerType),
                "OutlookExplorer should implement IDisposable.");
        }

        [TestMethod]
        public void OutlookExplorer_HasSinglePublicConstructor_TakingExplorer()
        {
            // GetConstructors without binding flags returns only public instance constructors, so
            // extra internal or private constructors do not affect this count.
            var ctors = _outlookExplorerType.GetConstructors();
            Assert.AreEqual(1, ctors.Length, "Expected exactly one public constructor.");

            var parameters = ctors[0].GetParameters();
            Assert.AreEqual(1, parameters.Length);
            // Only the simple type name is compared, which lets the test avoid referencing the
            // Outlook interop assembly; any parameter type named Explorer passes.
            Assert.AreEqual("Explorer", parameters[0].ParameterType.Name);
        }

        [TestMethod]
        public void OutlookExplorer_DefinesExpectedEvents()
        {
            var closeEvent = _outlookExplorerType.GetEvent("Close", BindingFlags.Public | BindingFlags.Instance);
            var invalidateEvent = _outlookExplorerType.GetEvent("InvalidateControl", BindingFlags.Public | BindingFlags.Instance);

            Assert.IsNotNull(closeEvent, "Expected public event 'Close'.");
            Assert.IsNotNull(invalidateEvent, "Expected public event 'InvalidateControl'.");

            // Close must be the plain EventHandler, while InvalidateControl must be exactly
            // EventHandler<InvalidateEventArgs>, built at runtime because the args type is only
            // known by reflection.
            Assert.AreEqual(typeof(EventHandler), closeEvent.EventHandlerType);
            Assert.AreEqual(
                typeof(EventHandler<>).MakeGenericType(_invalidateEventArgsType),
                invalidateEvent.EventHandlerType);
        }

        [TestMethod]
        public void OutlookExplorer_HasExplorerGuidPublicField()
        {
            var field = _outlookExplorerType.GetField("ExplorerGuid", BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(field, "Expected public instance field 'ExplorerGuid'.");
            Assert.AreEqual(typeof(Guid), field.FieldType);
        }

        [TestMethod]
        public void OutlookExplorer_HasTaskPaneProperty()
        {
            var property = _outlookExplorerType.GetProperty("TaskPane", BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(property, "Expected public instance property 'TaskPane'.");
            // Compared by simple name only, as with Explorer, so no Office tools reference is
            // needed here.
            Assert.AreEqual("CustomTaskPane", property.PropertyType.Name);
            Assert.IsTrue(property.CanRead);
            Assert.IsTrue(property.CanWrite);
        }

        [TestMethod]
        public void OutlookExplorer_HasInternalTokenProperty()
        {
            // NonPublic matches internal and private members alike, so this lookup cannot tell the
            // two accessibilities apart.
            var property = _outlookExplorerType.GetProperty("Token", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.IsNotNull(property, "Expected internal instance property 'Token'.");
            Assert.AreEqual(typeof(CancellationToken), property.PropertyType);
            Assert.IsTrue(property.CanRead);
            // CanWrite false means the property has no setter of any accessibility.
            Assert.IsFalse(property.CanWrite);
        }

        [TestMethod]
        public void OutlookExplorer_HasInternalWindowProperty_ReturningExplorer()
        {
            var property = _outlookExplorerType.GetProperty("Window", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.IsNotNull(property, "Expected internal instance property 'Window'.");
            Assert.AreEqual("Explorer", property.PropertyType.Name);
            Assert.IsTrue(property.CanRead);
            Assert.IsFalse(property.CanWrite);
        }

        [TestMethod]
        public void OutlookExplorer_HasInternalRefreshTokenMethod()
        {
            // GetMethod throws AmbiguousMatchException if RefreshToken ever gains an overload, so
            // adding one would break this and the behavioral test below.
            var method = _outlookExplorerType.GetMethod("RefreshToken", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.IsNotNull(method, "Expected internal instance method 'RefreshToken'.");
            Assert.AreEqual(typeof(void), method.ReturnType);
            Assert.AreEqual(0, method.GetParameters().Length);
        }

        [TestMethod]
        public void OutlookExplorer_HasPrivateSelectionChangeAndCloseHandlers()
        {
            var selectionChange = _outlookExplorerType.GetMethod(
                "m_Window_SelectionChange",
                BindingFlags.Instance | BindingFlags.NonPublic);
            var closeHandler = _outlookExplorerType.GetMethod(
                "OutlookExplorerWindow_Close",
                BindingFlags.Instance | BindingFlags.NonPublic);
            var raiseInvalidate = _outlookExplorerType.GetMethod(
                "RaiseInvalidateControl",
                BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.IsNotNull(selectionChange, "Expected private 'm_Window_SelectionChange' handler.");
            Assert.IsNotNull(closeHandler, "Expected private 'OutlookExplorerWindow_Close' handler.");
            Assert.IsNotNull(raiseInvalidate, "Expected private 'RaiseInvalidateControl(string)' helper.");

            // Both handlers take no parameters, while RaiseInvalidateControl takes a single
            // string, the control id passed on to subscribers.
            Assert.AreEqual(0, selectionChange.GetParameters().Length);
            Assert.AreEqual(0, closeHandler.GetParameters().Length);
            Assert.AreEqual(1, raiseInvalidate.GetParameters().Length);
            Assert.AreEqual(typeof(string), raiseInvalidate.GetParameters()[0].ParameterType);
        }

        [TestMethod]
        public void OutlookExplorer_DeclaresExpectedPrivateFields()
        {
            var windowField = _outlookExplorerType.GetField("_window", BindingFlags.Instance | BindingFlags.NonPublic);
            // Despite its name, _cancToken holds the CancellationTokenSource itself, not a token;
            // the helpers below read and write it under this exact name.
            var tokenField = _outlookExplorerType.GetField("_cancToken", BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.IsNotNull(windowField, "Expected private '_window' field.");
            Assert.IsNotNull(tokenField, "Expected private '_cancToken' field.");
            Assert.AreEqual("Explorer", windowField.FieldType.Name);
            Assert.AreEqual(typeof(CancellationTokenSource), tokenField.FieldType);
        }

        // ------------------------------------------------------------------
        // Behavioral tests around the underlying CancellationTokenSource
        // (manipulated via reflection, since instantiating OutlookExplorer
        // directly would require runtime Outlook COM dependencies).
        // ------------------------------------------------------------------

        private static object CreateUninitializedInstance()
        {
            // Allocates the object without running constructors or field initializers, so every
            // field starts as null or zero; tests must set _cancToken before touching anything
            // that reads it.
            return FormatterServices.GetUninitializedObject(_outlookExplorerType);
        }

        private static void SetCancToken(object instance, CancellationTokenSource cts)
        {
            var field = _outlookExplorerType.GetField("_cancToken", BindingFlags.Instance | BindingFlags.NonPublic);
            // Replaces whatever the field held without disposing it; callers own the source they
            // pass in.
            field.SetValue(instance, cts);
        }

        private static CancellationTokenSource GetCancToken(object instance)
        {
            var field = _outlookExplorerType.GetField("_cancToken", BindingFlags.Instance | BindingFlags.NonPublic);
            // Returns null when nothing has been planted, since the instance skipped its
            // constructor.
            return (CancellationTokenSource)field.GetValue(instance);
        }

        [TestMethod]
        public void Token_ReturnsTokenOfUnderlyingSource()
        {
            var instance = CreateUninitializedInstance();
            using (var cts = new CancellationTokenSource())
            {
                SetCancToken(instance, cts);

                var property = _outlookExplorerType.GetProperty("Token", BindingFlags.Instance | BindingFlags.NonPublic);
                var token = (CancellationToken)property.GetValue(instance);

                // Tokens from the same source compare equal, so this proves Token forwards the
                // planted source's token.
                Assert.AreEqual(cts.Token, token);
                Assert.IsFalse(token.IsCancellationRequested);

                // Cancelling and reading again confirms the property reports the live state of the
                // planted source.
                cts.Cancel();

                token = (CancellationToken)property.GetValue(instance);
                Assert.IsTrue(token.IsCancellationRequested);
            }
        }

        [TestMethod]
        public void RefreshToken_CancelsCurrentSourceAndReplacesIt()
        {
            var instance = CreateUninitializedInstance();
            var oldCts = new CancellationTokenSource();
            SetCancToken(instance, oldCts);
            // Captured before the call so it keeps pointing at the old source after RefreshToken
            // swaps the field.
            var previousToken = oldCts.Token;

            var method = _outlookExplorerType.GetMethod("RefreshToken", BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(instance, null);

            // The old token must be cancelled, so work started under it is told to stop once a
            // refresh happens.
            Assert.IsTrue(previousToken.IsCancellationRequested, "The previous CancellationTokenSource should be cancelled.");

            var newCts = GetCancToken(instance);
            Assert.IsNotNull(newCts);
            // AreNotSame confirms a new source object was stored, not the old one reset in place.
            Assert.AreNotSame(oldCts, newCts);
            Assert.IsFalse(newCts.IsCancellationRequested);

            // Neither source is cleaned up by the uninitialized instance, so the test disposes
            // both; a second Dispose on a CancellationTokenSource does nothing.
            newCts.Dispose();
            oldCts.Dispose();
        }

        [TestMethod]
        public void Dispose_DisposesUnderlyingTokenSource()
        {
            var instance = CreateUninitializedInstance();
            var cts = new CancellationTokenSource();
            SetCancToken(instance, cts);

            ((IDisposable)instance).Dispose();

            // Cancel on a disposed CancellationTokenSource throws ObjectDisposedException, which
            // is how the test observes that Dispose reached the source.
            Assert.ThrowsException<ObjectDisposedException>(() => cts.Cancel());
        }

        [TestMethod]
        public void Dispose_SwallowsExceptions_WhenSourceAlreadyDisposed()
        {
            var instance = CreateUninitializedInstance();
            var cts = new CancellationTokenSource();
            // Disposed before being planted, so the wrapper's Dispose meets an already-disposed
            // source; the test passes only if no exception escapes.
            cts.Dispose();
            SetCancToken(instance, cts);

            // Calling Dispose when the underlying CTS is already disposed
            // should not throw.
            ((IDisposable)instance).Dispose();
        }

        [TestMethod]
        public void Dispose_CalledMultipleTimes_DoesNotThrow()
        {
            var instance = CreateUninitializedInstance();
            // Repeated calls must be harmless; from the second call onward Dispose runs against
            // whatever state the first call left behind.
            SetCancToken(instance, new CancellationTokenSource());

            var disposable = (IDisposable)instance;
            disposable.Dispose();
            disposable.Dispose();
            disposable.Dispose();
        }

        // ------------------------------------------------------------------
        // RaiseInvalidateControl behavior (invoked via reflection since the
        // method is private).
        // ------------------------------------------------------------------

        private static class InvalidateControlListener
        {
            /// <summary>
            /// Subscribes to the <c>InvalidateControl</c> event using a compiled
            /// expression tree that closes over an <c>InvalidateBox</c>.
            /// </summary>
            public static void Subscribe(
                Type ownerType,
                Type invalidateEventArgsType,
                object target,
                out Func<object> getSender,
                out Func<string> getControlId,
                out Func<int> getCount)
            {
                // The box becomes a constant in the expression tree, so the compiled handler and
                // the getters returned below share this one object.
                var box = new InvalidateBox();

                // The handler reads ControlID off the event args; if the property is renamed or
                // made non-public, this assert fails before any subscription.
                var controlIdProperty = invalidateEventArgsType.GetProperty("ControlID", BindingFlags.Public | BindingFlags.Instance);
                Assert.IsNotNull(controlIdProperty);

                // The two parameters mirror EventHandler<T>: an object sender and the event-args
                // type itself.
                var senderParam = System.Linq.Expressions.Expression.Parameter(typeof(object), "sender");
                var eParam = System.Linq.Expressions.Expression.Parameter(invalidateEventArgsType, "e");

                var captureMethod = typeof(InvalidateBox).GetMethod(nameof(InvalidateBox.Capture));
                // Builds the body box.Capture(sender, e.ControlID), so every raise records the
                // sender and the control id.
                var call = System.Linq.Expressions.Expression.Call(
                    System.Linq.Expressions.Expression.Constant(box),
                    captureMethod,
                    senderParam,
                    System.Linq.Expressions.Expression.Property(eParam, controlIdProperty));

                // Passing the exact handler type makes Compile return a delegate of the event's
                // own type; AddEventHandler rejects a delegate of any other type.
                var handlerType = typeof(EventHandler<>).MakeGenericType(invalidateEventArgsType);
                var lambda = System.Linq.Expressions.Expression.Lambda(
                    handlerType,
                    call,
                    new[] { senderParam, eParam });
                var handler = lambda.Compile();

                var evt = ownerType.GetEvent("InvalidateControl", BindingFlags.Public | BindingFlags.Instance);
                // The handler is attached to the given instance only, so raises on other instances
                // are not counted.
                evt.AddEventHandler(target, handler);

                // Each getter reads the box when called, so assertions see the latest values
                // rather than a snapshot taken at subscription.
                getCount = () => box.Count;
                getSender = () => box.LastSender;
                getControlId = () => box.LastControlId;
            }

            public class InvalidateBox
            {
                /// <summary>
                /// Count grows by one per raise, while the two Last fields are overwritten, keeping
                /// only the most recent call.
                /// </summary>
                public int Count;
                public object LastSender;
                public string LastControlId;

                public void Capture(object sender, string controlId)
                {
                    Count++;
                    LastSender = sender;
                    LastControlId = controlId;
                }
            }
        }

        [TestMethod]
        public void RaiseInvalidateControl_FiresEventWithProvidedControlId()
        {
            var instance = CreateUninitializedInstance();

            InvalidateControlListener.Subscribe(
                _outlookExplorerType,
                _invalidateEventArgsType,
                instance,
                out var getSender,
                out var getControlId,
                out var getCount);

            var raiseInvalidate = _outlookExplorerType.GetMethod(
                "RaiseInvalidateControl",
                BindingFlags.Instance | BindingFlags.NonPublic);

            // A single raise with "MyTab" should yield one capture, carry that id unchanged, and
            // use the instance itself as sender.
            raiseInvalidate.Invoke(instance, new object[] { "MyTab" });

            Assert.AreEqual(1, getCount());
            // AreSame checks reference identity, so the event must pass the wrapper object itself,
            // not a copy or another object.
            Assert.AreSame(instance, getSender());
            Assert.AreEqual("MyTab", getControlId());
        }

        [TestMethod]
        public void RaiseInvalidateControl_NoSubscribers_DoesNotThrow()
        {
            var instance = CreateUninitializedInstance();
            var raiseInvalidate = _outlookExplorerType.GetMethod(
                "RaiseInvalidateControl",
                BindingFlags.Instance | BindingFlags.NonPublic);

            // Should be a no-op when no handler is registered.
            raiseInvalidate.Invoke(instance, new object[] { "anything" });
            // A null control id with no subscribers must also pass; an exception inside the method
            // would reach the test wrapped in a TargetInvocationException and fail it.
            raiseInvalidate.Invoke(instance, new object[] { null });
        }
    }
}

/*
 * Checks the shape and some behaviour of an internal Outlook inspector wrapper that the test code
 * cannot name at compile time. Class setup loads the add-in assembly by name and stores the
 * wrapper type, its invalidate event-args type and its mail helper type in static fields. Shape
 * tests look up constructors, events, fields, properties and methods with public or non-public
 * instance binding flags and compare their types. Outlook and Office interop types are compared by
 * simple name, and types from the add-in assembly by identity. Behaviour tests build instances
 * without running the constructor and drive the token cancelling, the task pane property, the guid
 * field and the invalidate raising through reflection. A nested listener compiles a typed event
 * handler that counts raised invalidate events and records the last one.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    /// <summary>
    /// Unit tests for TelroVo.Core.KleosOutlookAddIn.OutlookInspector.
    ///
    /// The OutlookInspector class is declared INTERNAL, so we cannot reference it
    /// by name at compile time. We therefore inspect it via reflection:
    ///
    ///   - Constructor + event / method / property surface
    ///   - Internal members accessed through reflection (Window, CurrentMail, Helper, InvalidToken)
    ///   - The TaskPane getter / setter on an uninitialized instance
    ///   - The internal InvalidToken() logic (which cancels the supplied CancellationTokenSource)
    /// </summary>
    [TestClass]
    public class OutlookInspectorTests
    {
        /// <summary>
        /// Assembly.Load resolves this short name through the normal probing rules, so the add-in
        /// assembly has to be where the test host can find it.
        /// </summary>
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        /// <summary>
        /// Full names include the namespace. GetType is called with throwOnError false, so a
        /// misspelt name returns null and the assert below reports it, instead of an exception.
        /// </summary>
        private const string TypeName = "TelroVo.Core.KleosOutlookAddIn.OutlookInspector";
        private const string InvalidateEventArgsTypeName = "TelroVo.Core.KleosOutlookAddIn.InvalidateEventArgs";
        private const string MailHelperTypeName = "TelroVo.Core.KleosOutlookAddIn.AddinHelpers.MailHelper";

        /// <summary>
        /// Filled once in ClassInit and only read afterwards, so every test relies on all four
        /// being non-null.
        /// </summary>
        private static Assembly _addinAssembly;
        private static Type _outlookInspectorType;
        private static Type _invalidateEventArgsType;
        private static Type _mailHelperType;

        /// <summary>
        /// Runs once for the class before any test. If an assert here fails, MSTest fails every
        /// test in the class.
        /// </summary>
        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            // Assembly.Load reports a missing assembly by throwing, which also fails class
            // initialization.
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly,
                $"Could not load assembly '{AssemblyName}'.");

            _outlookInspectorType = _addinAssembly.GetType(TypeName, throwOnError: false);
            Assert.IsNotNull(_outlookInspectorType,
                $"Type '{TypeName}' was not found.");

            // This type is needed to close EventHandler<T> for the event-type check and for the
            // handler the listener compiles.
            _invalidateEventArgsType = _addinAssembly.GetType(InvalidateEventArgsTypeName, throwOnError: false);
            Assert.IsNotNull(_invalidateEventArgsType,
                $"Type '{InvalidateEventArgsTypeName}' was not found.");

            // The helper type is resolved as a Type so that properties and fields can be compared
            // to it by identity rather than by name.
            _mailHelperType = _addinAssembly.GetType(MailHelperTypeName, throwOnError: false);
            Assert.IsNotNull(_mailHelperType,
                $"Type '{MailHelperTypeName}' was not found.");
        }

        // -----------------------------------------------------------------
        // Constructor / type shape
        // -----------------------------------------------------------------

        [TestMethod]
        public void OutlookInspector_IsInternalNonAbstractClass()
        {
            // IsPublic is false for any non-public top-level type, so this pins visibility only as
            // far as "not public".
            Assert.IsTrue(_outlookInspectorType.IsClass);
            Assert.IsFalse(_outlookInspectorType.IsPublic,
                "OutlookInspector should not be public (declared internal).");
            Assert.IsFalse(_outlookInspectorType.IsAbstract);
            // The class is NOT sealed (no `sealed` modifier) but a plain class.
            Assert.IsFalse(_outlookInspectorType.IsSealed);
        }

        /// <summary>
        /// GetConstructors with no arguments returns only public instance constructors, so private
        /// or internal constructors do not count toward the single one expected.
        /// </summary>
        [TestMethod]
        public void OutlookInspector_HasSinglePublicConstructor_TakingInspector()
        {
            ConstructorInfo[] ctors = _outlookInspectorType.GetConstructors();
            Assert.AreEqual(1, ctors.Length, "Expected exactly one public constructor.");

            // Only the simple Name is compared, so any type called Inspector, in any namespace,
            // satisfies the check.
            ParameterInfo[] ctorParams = ctors[0].GetParameters();
            Assert.AreEqual(1, ctorParams.Length);
            // Outlook.Inspector is the single parameter type
            Assert.AreEqual("Inspector", ctorParams[0].ParameterType.Name);
        }

        [TestMethod]
        public void OutlookInspector_DefinesExpectedEvents()
        {
            // Public | Instance excludes static and non-public events, so an event of the right
            // name with other modifiers comes back null.
            EventInfo closeEvent = _outlookInspectorType.GetEvent("Close", BindingFlags.Public | BindingFlags.Instance);
            EventInfo invalidateEvent = _outlookInspectorType.GetEvent("InvalidateControl",
                BindingFlags.Public | BindingFlags.Instance);

            Assert.IsNotNull(closeEvent, "Expected public event 'Close'.");
            Assert.IsNotNull(invalidateEvent, "Expected public event 'InvalidateControl'.");

            // Close must be declared with the non-generic EventHandler, so its subscribers receive
            // plain EventArgs.
            Assert.AreEqual(typeof(EventHandler), closeEvent.EventHandlerType);

            // The closed generic type is compared by equality, which holds only if the event uses
            // exactly the args type loaded in ClassInit.
            Type invalidateHandlerType = typeof(EventHandler<>).MakeGenericType(_invalidateEventArgsType);
            Assert.AreEqual(invalidateHandlerType, invalidateEvent.EventHandlerType);
        }

        [TestMethod]
        public void OutlookInspector_HasInspectorGuidPublicField()
        {
            // GetField finds fields only, so a property named InspectorGuid would fail this check.
            FieldInfo field = _outlookInspectorType.GetField("InspectorGuid", BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(field, "Expected public instance field 'InspectorGuid'.");
            Assert.AreEqual(typeof(Guid), field.FieldType);
        }

        [TestMethod]
        public void OutlookInspector_HasPublicCancTokenField()
        {
            // SetCancToken and GetCancToken below use the same public lookup, so the behaviour
            // tests also depend on this field staying public.
            FieldInfo field = _outlookInspectorType.GetField("_cancToken", BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(field, "Expected public instance field '_cancToken'.");
            Assert.AreEqual(typeof(System.Threading.CancellationTokenSource), field.FieldType);
        }

        [TestMethod]
        public void OutlookInspector_HasTaskPaneProperty()
        {
            PropertyInfo prop = _outlookInspectorType.GetProperty("TaskPane",
                BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(prop, "Expected public instance property 'TaskPane'.");
            // CustomTaskPane is matched by simple name only, like the other interop types.
            Assert.AreEqual("CustomTaskPane", prop.PropertyType.Name);
            // CanRead and CanWrite only say that accessors exist. They do not check accessor
            // visibility, so a private setter would still pass.
            Assert.IsTrue(prop.CanRead);
            Assert.IsTrue(prop.CanWrite);
        }

        [TestMethod]
        public void OutlookInspector_HasInternalWindowProperty_ReturningInspector()
        {
            // NonPublic matches internal, private and protected members alike, so this lookup does
            // not prove the property is internal.
            PropertyInfo prop = _outlookInspectorType.GetProperty("Window",
                BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsNotNull(prop, "Expected internal instance property 'Window'.");
            Assert.AreEqual("Inspector", prop.PropertyType.Name);
            Assert.IsTrue(prop.CanRead);
            // CanWrite is false only when there is no set accessor of any visibility.
            Assert.IsFalse(prop.CanWrite); // get-only property
        }

        [TestMethod]
        public void OutlookInspector_HasInternalCurrentMailProperty()
        {
            PropertyInfo prop = _outlookInspectorType.GetProperty("CurrentMail",
                BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsNotNull(prop, "Expected internal instance property 'CurrentMail'.");
            // CurrentMail and the _currentMail field below are both expected to be MailItem by
            // name.
            Assert.AreEqual("MailItem", prop.PropertyType.Name);
            Assert.IsTrue(prop.CanRead);
            Assert.IsFalse(prop.CanWrite);
        }

        [TestMethod]
        public void OutlookInspector_HasInternalHelperProperty_ReturningMailHelper()
        {
            PropertyInfo prop = _outlookInspectorType.GetProperty("Helper",
                BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsNotNull(prop, "Expected internal instance property 'Helper'.");
            // Compared by Type identity against the helper type from the same assembly, not by
            // name.
            Assert.AreEqual(_mailHelperType, prop.PropertyType);
            Assert.IsTrue(prop.CanRead);
            Assert.IsFalse(prop.CanWrite);
        }

        [TestMethod]
        public void OutlookInspector_HasInternalInvalidTokenMethod()
        {
            // GetMethod throws AmbiguousMatchException if several non-public instance overloads
            // share this name, so InvalidToken must not be overloaded.
            MethodInfo method = _outlookInspectorType.GetMethod("InvalidToken",
                BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsNotNull(method, "Expected internal instance method 'InvalidToken'.");
            Assert.AreEqual(typeof(void), method.ReturnType);
            // Having no parameters lets the behaviour tests call Invoke with a null argument
            // array.
            Assert.AreEqual(0, method.GetParameters().Length);
        }

        [TestMethod]
        public void OutlookInspector_HasPrivateCloseAndRaiseInvalidateHandlers()
        {
            // Both lookups need a single method per name; overloads would make GetMethod throw
            // instead of returning null.
            MethodInfo closeHandler = _outlookInspectorType.GetMethod("OutlookInspectorWindow_Close",
                BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo raise = _outlookInspectorType.GetMethod("RaiseInvalidateControl",
                BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.IsNotNull(closeHandler, "Expected private 'OutlookInspectorWindow_Close' handler.");
            Assert.IsNotNull(raise, "Expected private 'RaiseInvalidateControl(string)' helper.");

            // private void OutlookInspectorWindow_Close()
            Assert.AreEqual(0, closeHandler.GetParameters().Length);

            // private void RaiseInvalidateControl(string controlID)
            Assert.AreEqual(1, raise.GetParameters().Length);
            // The string parameter receives the control id that the listener later reads back from
            // the event args.
            Assert.AreEqual(typeof(string), raise.GetParameters()[0].ParameterType);
        }

        [TestMethod]
        public void OutlookInspector_DeclaresExpectedPrivateFields()
        {
            // Each private field is looked up separately, so the message names the exact field
            // that is missing.
            FieldInfo window = _outlookInspectorType.GetField("_window", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo mail = _outlookInspectorType.GetField("_mail", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo appt = _outlookInspectorType.GetField("_appointment", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo contact = _outlookInspectorType.GetField("_contact", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo task = _outlookInspectorType.GetField("_task", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo helper = _outlookInspectorType.GetField("_helper", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo currentMail = _outlookInspectorType.GetField("_currentMail", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.IsNotNull(window, "Expected private '_window' field.");
            Assert.IsNotNull(mail, "Expected private '_mail' field.");
            Assert.IsNotNull(appt, "Expected private '_appointment' field.");
            Assert.IsNotNull(contact, "Expected private '_contact' field.");
            Assert.IsNotNull(task, "Expected private '_task' field.");
            Assert.IsNotNull(helper, "Expected private '_helper' field.");
            Assert.IsNotNull(currentMail, "Expected private '_currentMail' field.");

            // Interop field types are matched by simple name; the helper field is matched by
            // identity two lines down.
            Assert.AreEqual("Inspector", window.FieldType.Name);
            Assert.AreEqual("MailItem", mail.FieldType.Name);
            Assert.AreEqual("AppointmentItem", appt.FieldType.Name);
            Assert.AreEqual("ContactItem", contact.FieldType.Name);
            Assert.AreEqual("TaskItem", task.FieldType.Name);
            Assert.AreEqual(_mailHelperType, helper.FieldType);
            Assert.AreEqual("MailItem", currentMail.FieldType.Name);
            // IsInitOnly is true for readonly fields. On an uninitialized instance this field
            // stays null because no constructor assigns it.
            Assert.IsTrue(currentMail.IsInitOnly, "_currentMail should be readonly.");
        }

        // -----------------------------------------------------------------
        // Internal InvalidToken() — cancels the underlying CancellationTokenSource
        // -----------------------------------------------------------------

        private static object CreateUninitializedInstance()
        {
            // We bypass the constructor (which requires a real Inspector COM object)
            // by creating an uninitialized instance via FormatterServices.
            return System.Runtime.Serialization.FormatterServices.GetUninitializedObject(_outlookInspectorType);
        }

        /// <summary>
        /// Uninitialized instances start with a null token source, so each test installs its own
        /// before calling InvalidToken.
        /// </summary>
        private static void SetCancToken(object instance, System.Threading.CancellationTokenSource cts)
        {
            FieldInfo field = _outlookInspectorType.GetField("_cancToken", BindingFlags.Public | BindingFlags.Instance);
            // SetValue writes into the given object, so the instance under test then holds a
            // reference to the caller's token source.
            field.SetValue(instance, cts);
        }

        private static System.Threading.CancellationTokenSource GetCancToken(object instance)
        {
            FieldInfo field = _outlookInspectorType.GetField("_cancToken", BindingFlags.Public | BindingFlags.Instance);
            // A null field comes back as null. A value of any other type would throw
            // InvalidCastException at this cast.
            return (System.Threading.CancellationTokenSource)field.GetValue(instance);
        }

        [TestMethod]
        public void InvalidToken_CancelsUnderlyingCancellationTokenSource()
        {
            // Each test makes its own instance, so no state carries over between tests through the
            // object.
            object instance = CreateUninitializedInstance();
            // The using block disposes the source only after the assertions. Cancelling a disposed
            // source would throw ObjectDisposedException.
            using (var cts = new System.Threading.CancellationTokenSource())
            {
                SetCancToken(instance, cts);

                // Baseline: a new source is not cancelled, so the later assert shows the change
                // came from InvalidToken.
                Assert.IsFalse(cts.IsCancellationRequested);

                MethodInfo method = _outlookInspectorType.GetMethod("InvalidToken",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                // Exceptions from the target arrive wrapped in TargetInvocationException, which
                // fails the test.
                method.Invoke(instance, null);

                // The test uses the same cts object it installed, so this sees the cancellation on
                // the exact instance that was passed in.
                Assert.IsTrue(cts.IsCancellationRequested,
                    "InvalidToken() should cancel the underlying CancellationTokenSource.");

                // The field reference is preserved.
                Assert.AreSame(cts, GetCancToken(instance));
            }
        }

        /// <summary>
        /// Passes as long as neither Invoke throws and the source ends up cancelled.
        /// </summary>
        [TestMethod]
        public void InvalidToken_CalledTwice_DoesNotThrow()
        {
            object instance = CreateUninitializedInstance();
            using (var cts = new System.Threading.CancellationTokenSource())
            {
                SetCancToken(instance, cts);

                MethodInfo method = _outlookInspectorType.GetMethod("InvalidToken",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                // Cancelling an already-cancelled CancellationTokenSource is a no-op
                method.Invoke(instance, null);
                method.Invoke(instance, null);

                // The second call must leave the source cancelled rather than reset or replace it.
                Assert.IsTrue(cts.IsCancellationRequested);
            }
        }

        // -----------------------------------------------------------------
        // TaskPane property on an uninitialized instance
        // -----------------------------------------------------------------

        [TestMethod]
        public void TaskPane_CanBeSetAndRetrieved()
        {
            // GetUninitializedObject runs no constructor and no field initializers, so every field
            // is left at its default and no Outlook object is needed.
            object instance = CreateUninitializedInstance();
            PropertyInfo prop = _outlookInspectorType.GetProperty("TaskPane",
                BindingFlags.Public | BindingFlags.Instance);

            // Default is null
            Assert.IsNull(prop.GetValue(instance), "Default TaskPane should be null.");

            // Setting null keeps it null
            prop.SetValue(instance, null);
            // Only null is written, so the setter is exercised without constructing any task pane
            // object.
            Assert.IsNull(prop.GetValue(instance));
        }

        [TestMethod]
        public void InspectorGuid_CanBeAssignedAndRoundTripped()
        {
            object instance = CreateUninitializedInstance();
            FieldInfo guidField = _outlookInspectorType.GetField("InspectorGuid",
                BindingFlags.Public | BindingFlags.Instance);

            // With no constructor run, the Guid field holds its default, Guid.Empty.
            Assert.AreEqual(Guid.Empty, (Guid)guidField.GetValue(instance));

            Guid expected = Guid.NewGuid();
            // SetValue boxes the Guid. GetValue returns a new boxed copy, which the cast unboxes
            // for the value comparison.
            guidField.SetValue(instance, expected);
            Assert.AreEqual(expected, (Guid)guidField.GetValue(instance));
        }

        // -----------------------------------------------------------------
        // RaiseInvalidateControl — observable side effect via the
        // event subscription
        // -----------------------------------------------------------------

        [TestMethod]
        public void RaiseInvalidateControl_FiresEventWithProvidedControlId()
        {
            // On an uninitialized instance the event starts with no handlers, so the listener's
            // handler is the only one that runs.
            object instance = CreateUninitializedInstance();

            // Subscribe via reflection
            InvalidateControlListener.Subscribe(
                ownerType: _outlookInspectorType,
                invalidateEventArgsType: _invalidateEventArgsType,
                target: instance,
                out Func<object> getSender,
                out Func<string> getControlId,
                out Func<int> getCount);

            // Private and parameterless apart from the id, so the test invokes it with a
            // one-element argument array.
            MethodInfo raise = _outlookInspectorType.GetMethod("RaiseInvalidateControl",
                BindingFlags.NonPublic | BindingFlags.Instance);
            // Because the listener reads ControlID back from the event args, this confirms that
            // "MyTab" reaches subscribers unchanged and that the instance is passed as sender.
            raise.Invoke(instance, new object[] { "MyTab" });

            // A count of exactly 1 shows that one raise delivers one call, not several.
            Assert.AreEqual(1, getCount());
            Assert.AreSame(instance, getSender());
            Assert.AreEqual("MyTab", getControlId());
        }

        [TestMethod]
        public void RaiseInvalidateControl_NoSubscribers_DoesNotThrow()
        {
            // With no subscribers the event's delegate is null, so the method must handle an empty
            // invocation list for both a normal id and a null id.
            object instance = CreateUninitializedInstance();
            MethodInfo raise = _outlookInspectorType.GetMethod("RaiseInvalidateControl",
                BindingFlags.NonPublic | BindingFlags.Instance);

            // Fire with no subscribers attached — must be a no-op
            raise.Invoke(instance, new object[] { "anything" });

            // Also exercise a null control id
            raise.Invoke(instance, new object[] { null });
        }

        [TestMethod]
        public void RaiseInvalidateControl_MultipleInvocations_AreAllDelivered()
        {
            // One listener is attached for all three raises, so its count adds up across calls.
            object instance = CreateUninitializedInstance();
            InvalidateControlListener.Subscribe(
                ownerType: _outlookInspectorType,
                invalidateEventArgsType: _invalidateEventArgsType,
                target: instance,
                out Func<object> getSender,
                out Func<string> getControlId,
                out Func<int> getCount);

            MethodInfo raise = _outlookInspectorType.GetMethod("RaiseInvalidateControl",
                BindingFlags.NonPublic | BindingFlags.Instance);

            // The box keeps only the latest sender and id, so after "A", "B", "C" the id must read
            // "C" and the count 3.
            raise.Invoke(instance, new object[] { "A" });
            raise.Invoke(instance, new object[] { "B" });
            raise.Invoke(instance, new object[] { "C" });

            Assert.AreEqual(3, getCount());
            Assert.AreEqual("C", getControlId());
            Assert.AreSame(instance, getSender());
        }

        // -----------------------------------------------------------------
        // Helper: subscribes to InvalidateControl with a compiled
        // EventHandler<T> that records the sender and the ControlID.
        // -----------------------------------------------------------------

        private static class InvalidateControlListener
        {
            /// <summary>
            /// Builds a handler that writes into one shared box, attaches it to the target's
            /// InvalidateControl event, and returns three getters that read that box.
            /// </summary>
            public static void Subscribe(
                Type ownerType,
                Type invalidateEventArgsType,
                object target,
                out Func<object> getSender,
                out Func<string> getControlId,
                out Func<int> getCount)
            {
                // The same box is embedded as a constant in the compiled handler and captured by
                // the getters, so the getters see what the handler writes.
                var box = new InvalidateBox();

                // Build the lambda manually:
                //   (sender, e) => box.Capture(sender, e.ControlID)
                PropertyInfo controlIdProp = invalidateEventArgsType.GetProperty("ControlID",
                    BindingFlags.Public | BindingFlags.Instance);
                // A missing or non-public ControlID property fails here, before any expression is
                // built.
                Assert.IsNotNull(controlIdProp);

                ParameterExpression senderParam = Expression.Parameter(typeof(object), "sender");
                // e is typed as the concrete args type so that Expression.Property can bind
                // ControlID on it.
                ParameterExpression eParam = Expression.Parameter(invalidateEventArgsType, "e");

                // GetMethod with no flags finds only public methods, which is why Capture is
                // public.
                MethodInfo captureMethod = typeof(InvalidateBox).GetMethod("Capture");
                // Expression.Call checks argument types. ControlID must be assignable to Capture's
                // string parameter, or an ArgumentException is thrown here.
                MethodCallExpression body = Expression.Call(
                    Expression.Constant(box),
                    captureMethod,
                    senderParam,
                    Expression.Property(eParam, controlIdProp));

                // Lambda is given the delegate type explicitly, so the compiled delegate is
                // exactly EventHandler<T>. AddEventHandler requires this type to match the event's
                // handler type.
                Type handlerType = typeof(EventHandler<>).MakeGenericType(invalidateEventArgsType);
                Delegate handler = Expression
                    .Lambda(handlerType, body, senderParam, eParam)
                    .Compile();

                // AddEventHandler calls the event's add accessor on the target, just as a compiled
                // += would.
                EventInfo ev = ownerType.GetEvent("InvalidateControl", BindingFlags.Public | BindingFlags.Instance);
                ev.AddEventHandler(target, handler);

                // The getters read the box when they are called, not when they are created, so
                // they show every event raised before the assertion.
                getCount = () => box.Count;
                getSender = () => box.LastSender;
                getControlId = () => box.LastControlId;
            }

            /// <summary>
            /// A mutable holder with public fields that the compiled handler writes into.
            /// </summary>
            public class InvalidateBox
            {
                /// <summary>
                /// Starts at 0 and goes up by one for each delivered event.
                /// </summary>
                public int Count;
                public object LastSender;
                public string LastControlId;

                /// <summary>
                /// Overwrites the last sender and id each time, so only the most recent event is
                /// kept apart from the count.
                /// </summary>
                public void Capture(object sender, string controlId)
                {
                    Count++;
                    LastSender = sender;
                    LastControlId = controlId;
                }
            }
        }
    }
}

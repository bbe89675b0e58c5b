namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    using System;
    using System.Linq;
    using System.Reflection;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    /// <summary>
    /// <para>
    /// Tests for <c>TelroVo.Core.KleosOutlookAddIn.WindowService</c>.
    /// </para>
    /// <para>
    /// These tests verify that the constructor stores the supplied action, that
    /// <c>Close()</c> invokes it exactly once per call, and that calling <c>Close()</c>
    /// without an action propagates a <see cref="NullReferenceException"/>.
    /// </para>
    /// </summary>
    [TestClass]
    public class WindowServiceTests
    {
        /// <summary>
        /// The assembly name and the type's namespace differ, so both constants must be kept in
        /// step with the product separately.
        /// </summary>
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string TypeName = "TelroVo.Core.KleosOutlookAddIn.WindowService";

        private static Assembly _addinAssembly;
        private static Type _windowServiceType;

        /// <summary>
        /// Loads the assembly under test once per test class run.
        /// </summary>
        /// <param name="context">MS Test context.</param>
        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly, $"Could not load assembly '{AssemblyName}'.");

            _windowServiceType = _addinAssembly.GetType(TypeName, throwOnError: false);
            Assert.IsNotNull(_windowServiceType, $"Type '{TypeName}' was not found.");
        }

        /// <summary>
        /// Creates a new instance of the window service wrapping the supplied action.
        /// </summary>
        /// <param name="closeAction">The action to be invoked when <c>Close()</c> is called.</param>
        /// <returns>The created service instance.</returns>
        private static object CreateService(Action closeAction)
        {
            // Activator picks the constructor from the argument's runtime type; for a null
            // argument it must still resolve to the single Action constructor.
            return Activator.CreateInstance(_windowServiceType, closeAction);
        }

        /// <summary>
        /// Invokes the public <c>Close()</c> method on the supplied instance.
        /// Exceptions thrown by the inner action propagate as-is so callers can assert on them.
        /// </summary>
        /// <param name="instance">The window service instance.</param>
        private static void InvokeClose(object instance)
        {
            var method = _windowServiceType.GetMethod(
                "Close",
                BindingFlags.Instance | BindingFlags.Public);

            Assert.IsNotNull(method, "Public 'Close()' method not found.");

            try
            {
                method.Invoke(instance, null);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                // Rethrowing the inner exception lets tests catch the real type; its original
                // stack trace is replaced by this rethrow.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// The type under test is expected to be a non-abstract public class.
        /// </summary>
        [TestMethod]
        public void WindowService_IsPublicNonAbstractClass()
        {
            Assert.IsTrue(_windowServiceType.IsClass);
            Assert.IsTrue(_windowServiceType.IsPublic);
            Assert.IsFalse(_windowServiceType.IsAbstract);
            // Asserts the type is open for derivation; adding 'sealed' would fail this test.
            Assert.IsFalse(_windowServiceType.IsSealed); // class is not marked 'sealed'
        }

        /// <summary>
        /// The type under test is expected to implement <c>IWindowService</c>.
        /// </summary>
        [TestMethod]
        public void WindowService_ImplementsIWindowService()
        {
            var iWindowServiceType = _windowServiceType.GetInterfaces()
                .FirstOrDefault(i => i.FullName == "TelroVo.Kleos.Outlook.Infrastractures.IWindowService");

            Assert.IsNotNull(iWindowServiceType, "WindowService must implement TelroVo.Kleos.Outlook.Infrastractures.IWindowService.");
        }

        /// <summary>
        /// The public constructor is expected to take a single <see cref="Action"/> argument.
        /// </summary>
        [TestMethod]
        public void WindowService_HasSinglePublicConstructor_TakingAction()
        {
            var constructors = _windowServiceType.GetConstructors();
            // GetConstructors without flags returns public instance constructors only, so private
            // or static ones do not count here.
            Assert.AreEqual(1, constructors.Length, "Expected exactly one public constructor.");

            var parameters = constructors[0].GetParameters();
            Assert.AreEqual(1, parameters.Length);
            Assert.AreEqual(typeof(Action), parameters[0].ParameterType);
        }

        /// <summary>
        /// The public <c>Close()</c> method is expected to be parameterless and return void.
        /// </summary>
        [TestMethod]
        public void Close_HasExpectedSignature()
        {
            var method = _windowServiceType.GetMethod("Close", BindingFlags.Instance | BindingFlags.Public);
            Assert.IsNotNull(method);

            Assert.AreEqual(typeof(void), method.ReturnType);
            Assert.AreEqual(0, method.GetParameters().Length);
        }

        /// <summary>
        /// The instance should expose a private <c>_closeAction</c> field of type <see cref="Action"/>.
        /// </summary>
        [TestMethod]
        public void WindowService_HasPrivateCloseActionField()
        {
            // Tied to the private field name, so renaming the field breaks this and the two tests
            // that read it.
            var field = _windowServiceType.GetField("_closeAction", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.IsNotNull(field, "Expected private '_closeAction' field.");
            Assert.AreEqual(typeof(Action), field.FieldType);
        }

        /// <summary>
        /// The constructor should store the supplied <see cref="Action"/> in the private field.
        /// </summary>
        [TestMethod]
        public void Constructor_StoresProvidedAction()
        {
            Action action = () => { };

            var instance = CreateService(action);

            var field = _windowServiceType.GetField("_closeAction", BindingFlags.Instance | BindingFlags.NonPublic);
            // AreSame requires the very delegate instance, so wrapping or copying the action in
            // the constructor would fail.
            Assert.AreSame(action, field.GetValue(instance));
        }

        /// <summary>
        /// The constructor should accept a <see langword="null"/> action without throwing and store it as is.
        /// Invoking <c>Close()</c> on such an instance is covered by
        /// <see cref="Close_WithNullAction_ThrowsNullReferenceException"/>.
        /// </summary>
        [TestMethod]
        public void Constructor_AcceptsNullAction()
        {
            var instance = CreateService(null);

            Assert.IsNotNull(instance);

            var field = _windowServiceType.GetField("_closeAction", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.IsNull(field.GetValue(instance));
        }

        /// <summary>
        /// Calling <c>Close()</c> must invoke the wrapped action exactly once.
        /// </summary>
        [TestMethod]
        public void Close_InvokesProvidedAction()
        {
            var callCount = 0;
            // The lambda captures the local, so increments done inside Close are visible here.
            Action action = () => callCount++;

            var instance = CreateService(action);

            InvokeClose(instance);

            Assert.AreEqual(1, callCount, "Close() should invoke the supplied Action exactly once.");
        }

        /// <summary>
        /// Multiple distinct <c>Close()</c> invocations must each invoke the supplied action.
        /// </summary>
        [TestMethod]
        public void Close_CalledMultipleTimes_InvokesActionEachTime()
        {
            var callCount = 0;
            Action action = () => callCount++;

            var instance = CreateService(action);

            InvokeClose(instance);
            InvokeClose(instance);
            InvokeClose(instance);

            Assert.AreEqual(3, callCount);
        }

        /// <summary>
        /// Calling <c>Close()</c> on an instance constructed with a null action should fail with
        /// <see cref="NullReferenceException"/> because the type does not guard against null callbacks.
        /// </summary>
        [TestMethod]
        public void Close_WithNullAction_ThrowsNullReferenceException()
        {
            var instance = CreateService(null);

            try
            {
                InvokeClose(instance);
                // Assert.Fail throws an assertion exception, which the NullReferenceException
                // catch below does not swallow.
                Assert.Fail("Expected NullReferenceException when the underlying action is null.");
            }
            catch (NullReferenceException)
            {
                // expected
            }
        }

        /// <summary>
        /// Any exception thrown by the wrapped action should bubble up out of <c>Close()</c>.
        /// </summary>
        [TestMethod]
        public void Close_PropagatesExceptionsFromAction()
        {
            Action action = () => throw new InvalidOperationException("boom");

            var instance = CreateService(action);

            try
            {
                InvokeClose(instance);
                // If Close swallowed the exception, this line would fail the test.
                Assert.Fail("Expected the underlying exception to bubble up.");
            }
            catch (InvalidOperationException ex)
            {
                Assert.AreEqual("boom", ex.Message);
            }
        }

        /// <summary>
        /// Verifies that state captured by the action accumulates across invocations.
        /// </summary>
        [TestMethod]
        public void Close_PreservesActionState_AcrossInvocations()
        {
            var counter = 0;
            // Adding 5 per call gives 10 after two calls, proving both calls ran the same captured
            // closure.
            Action action = () => counter += 5;

            var instance = CreateService(action);

            InvokeClose(instance);
            InvokeClose(instance);

            Assert.AreEqual(10, counter);
        }

        /// <summary>
        /// Two independently constructed instances must have independent underlying actions.
        /// </summary>
        [TestMethod]
        public void DifferentInstances_HaveIndependentActions()
        {
            var counterA = 0;
            var counterB = 0;

            var instanceA = CreateService(() => counterA++);
            var instanceB = CreateService(() => counterB++);

            InvokeClose(instanceA);
            InvokeClose(instanceA);
            // Counts of 2 and 1 show each instance holds its own action rather than a shared one.
            InvokeClose(instanceB);

            Assert.AreEqual(2, counterA);
            Assert.AreEqual(1, counterB);
        }
    }
}

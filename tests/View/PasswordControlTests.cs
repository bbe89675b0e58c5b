/*
 * Tests a WPF password control in two ways: by reflection over its type (class shape, constructor,
 * the PasswordText dependency property, static metadata overrides, and private handler and field
 * signatures) and by creating instances on STA threads. The behaviour tests apply no template.
 * They plant a PasswordBox and a TextBox into the private fields by reflection, then invoke the
 * private handlers by name with null event args and check visibility and text. RunOnSta carries
 * any exception from its worker thread back to the test thread, so assertion failures inside it
 * still fail the test. Several tests force the static constructor to run before reading metadata.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelroVo.Kleos.Outlook.View.Controls;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Linq;

namespace AddIn_Test_Project.Tests.View
{
    /// <summary>
    /// The Windows category lets a test run include or exclude these WPF-dependent tests by filter.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class PasswordControlTests
    {
        // PasswordControl derives from System.Windows.Controls.Control, which must be created
        // on an STA thread. Run each instantiation test inside a dedicated STA thread.
        private static void RunOnSta(Action action)
        {
            // This is written on the worker thread and read only after Join returns, and Join
            // orders the two accesses.
            Exception captured = null;
            var thread = new Thread(() =>
            {
                // Everything is caught, including assertion failures raised inside action. An
                // unhandled exception on this thread would end the process instead of failing the
                // test.
                try { action(); } catch (Exception ex) { captured = ex; }
            });
            // The apartment state has to be set before Start, because setting it on a running
            // thread throws.
            thread.SetApartmentState(ApartmentState.STA);
            // If Join times out and the worker is still running, a background thread will not keep
            // the test host process alive.
            thread.IsBackground = true;
            thread.Start();
            // On timeout Assert.Fail throws, so captured is never checked and the worker is left
            // running.
            if (!thread.Join(TimeSpan.FromSeconds(15))) Assert.Fail("STA test thread timed out.");
            // The rethrown object keeps its type and message, so an AssertFailedException from
            // action shows up as that same failure here.
            if (captured != null) throw captured;
        }

        // The private instance fields backing the template parts, reached via reflection.
        private static FieldInfo PrivateField(string name) =>
            typeof(PasswordControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);

        #region Class declaration

        /// <summary>
        /// Only reflection is used and nothing is instantiated, so no STA thread is needed.
        /// </summary>
        [TestMethod]
        public void PasswordControl_IsPublicNonSealed_DerivedFromControl()
        {
            Type type = typeof(PasswordControl);

            Assert.IsTrue(type.IsClass);
            Assert.IsTrue(type.IsPublic);
            Assert.IsFalse(type.IsAbstract);
            Assert.IsFalse(type.IsSealed);
            // IsAssignableFrom accepts both direct and indirect derivation from Control.
            Assert.IsTrue(typeof(Control).IsAssignableFrom(type));
        }

        [TestMethod]
        public void PasswordControl_HasParameterlessPublicConstructor()
        {
            // GetConstructors() returns only public instance constructors, so the count of 1
            // leaves out the static constructor and any non-public ones.
            ConstructorInfo[] publicCtors = typeof(PasswordControl).GetConstructors();
            Assert.AreEqual(1, publicCtors.Length);
            Assert.AreEqual(0, publicCtors[0].GetParameters().Length);

            // Creating a Control requires an STA thread.
            RunOnSta(() =>
            {
                var instance = new PasswordControl();
                Assert.IsNotNull(instance);
                Assert.IsInstanceOfType(instance, typeof(Control));
            });
        }

        #endregion

        #region Static constructor metadata overrides

        /// <summary>
        /// GetMetadata falls back to inherited metadata when the type registers no override. The
        /// assertions therefore detect a missing override only through the DefaultValue check.
        /// </summary>
        [TestMethod]
        public void StaticConstructor_OverridesDefaultStyleKey_ToOwnType()
        {
            // Touch the type so the static ctor runs.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(PasswordControl).TypeHandle);

            // DefaultStyleKeyProperty is declared on FrameworkElement and reachable here via reflection.
            FieldInfo fieldInfo = typeof(FrameworkElement)
                .GetField("DefaultStyleKeyProperty", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
            // DefaultStyleKeyProperty is protected on FrameworkElement, so test code cannot name
            // it directly and the NonPublic flag is included.
            Assert.IsNotNull(fieldInfo);

            DependencyProperty defaultStyleKeyProperty = (DependencyProperty)fieldInfo.GetValue(null);
            // This is a direct cast, so metadata of another type throws InvalidCastException
            // before the null check runs.
            var metadata = (FrameworkPropertyMetadata)defaultStyleKeyProperty
                .GetMetadata(typeof(PasswordControl));

            Assert.IsNotNull(metadata);
            Assert.AreEqual<object>(typeof(PasswordControl), metadata.DefaultValue,
                "DefaultStyleKey should be overridden to typeof(PasswordControl).");
        }

        [TestMethod]
        public void StaticConstructor_OverridesFocusable_ToFalse()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(PasswordControl).TypeHandle);

            // Without an override here, the inherited value would come from Control, which
            // overrides Focusable to true, and the test would fail.
            PropertyMetadata metadata = UIElement.FocusableProperty.GetMetadata(typeof(PasswordControl));

            Assert.IsNotNull(metadata);
            Assert.AreEqual<object>(false, metadata.DefaultValue,
                "Focusable should be overridden to false.");
        }

        [TestMethod]
        public void StaticConstructor_OverridesTabNavigation_ToLocal()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(PasswordControl).TypeHandle);

            // Without an override, KeyboardNavigation.TabNavigation defaults to Continue.
            PropertyMetadata metadata = KeyboardNavigation.TabNavigationProperty.GetMetadata(typeof(PasswordControl));

            Assert.IsNotNull(metadata);
            Assert.AreEqual<object>(KeyboardNavigationMode.Local, metadata.DefaultValue,
                "TabNavigation should be overridden to KeyboardNavigationMode.Local.");
        }

        /// <summary>
        /// This reads effective values from a live instance. No local value is set on it, so the
        /// values come from the type's defaults.
        /// </summary>
        [TestMethod]
        public void Instance_RespectsFocusableAndTabNavigationOverrides()
        {
            RunOnSta(() =>
            {
                var instance = new PasswordControl();

                Assert.IsFalse(instance.Focusable, "Focusable default should be false.");
                // TabNavigation is an attached property, so it is read through the static getter
                // and not through an instance property.
                Assert.AreEqual(KeyboardNavigationMode.Local,
                    KeyboardNavigation.GetTabNavigation(instance));
            });
        }

        #endregion

        #region PasswordTextProperty

        [TestMethod]
        public void PasswordTextProperty_Metadata_IsCorrect()
        {
            // Reading the static field is enough to run the type initializer, so no STA thread or
            // instance is needed.
            DependencyProperty dp = PasswordControl.PasswordTextProperty;

            Assert.IsNotNull(dp);
            Assert.AreEqual<string>("PasswordText", dp.Name);
            Assert.AreEqual<Type>(typeof(string), dp.PropertyType);
            Assert.AreEqual<Type>(typeof(PasswordControl), dp.OwnerType);

            // Inspect the metadata registered for the owner type.
            var metadata = dp.GetMetadata(typeof(PasswordControl)) as FrameworkPropertyMetadata;

            Assert.IsNotNull(metadata, "Metadata should be FrameworkPropertyMetadata.");
            // The default is string.Empty, not null. The next test relies on this for fresh
            // instances.
            Assert.AreEqual<object>(string.Empty, metadata.DefaultValue);
            // A Binding that leaves Mode unset will update its source when the control sets
            // PasswordText.
            Assert.IsTrue(metadata.BindsTwoWayByDefault, "PasswordText should bind two-way by default.");
            // With no callback registered, setting PasswordText from outside runs no per-property
            // handler from this registration.
            Assert.IsNull(metadata.PropertyChangedCallback,
                "PasswordText is registered without a PropertyChangedCallback.");
        }

        #endregion

        #region PasswordText round trip

        [TestMethod]
        public void PasswordText_OnFreshInstance_IsEmptyString()
        {
            RunOnSta(() =>
            {
                var instance = new PasswordControl();
                // The instance has no local value, so it reads the registered default.
                Assert.AreEqual<string>(string.Empty, instance.PasswordText);
            });
        }

        [TestMethod]
        public void PasswordText_GetSet_RoundTripsValueThroughDependencyProperty()
        {
            RunOnSta(() =>
            {
                var instance = new PasswordControl();

                instance.PasswordText = "hunter2";
                Assert.AreEqual<string>("hunter2", instance.PasswordText);

                // Read via raw DependencyObject.GetValue to confirm the wrapper and the
                // dependency property store are in sync (no CLR backing field divergence).
                Assert.AreEqual("hunter2", (string)instance.GetValue(PasswordControl.PasswordTextProperty));

                // Prove the wrapper reads through the store rather than holding its own state.
                instance.SetValue(PasswordControl.PasswordTextProperty, "another");
                // The value was written with SetValue and bypassed the setter. Getting it back
                // through the wrapper shows the wrapper reads the store.
                Assert.AreEqual<string>("another", instance.PasswordText);

                // Empty string is an accepted value.
                instance.PasswordText = string.Empty;
                // Empty string is checked separately from null, because the registered default is
                // empty.
                Assert.AreEqual<string>(string.Empty, instance.PasswordText);

                // Null is also accepted by the store; the wrapper casts and returns null.
                instance.PasswordText = null;
                Assert.IsNull(instance.PasswordText);
            });
        }

        [TestMethod]
        public void PasswordText_AcceptsLongAndUnicodeStrings()
        {
            RunOnSta(() =>
            {
                var instance = new PasswordControl();

                // 4096 repeated characters check that the store does not truncate long values.
                string longValue = new string('p', 4096);
                instance.PasswordText = longValue;
                Assert.AreEqual<string>(longValue, instance.PasswordText);

                // The value includes accented letters, CJK characters and an emoji stored as a
                // surrogate pair. AreEqual compares ordinally, character by character.
                const string unicode = "pèéñ 中文 😀";
                instance.PasswordText = unicode;
                Assert.AreEqual<string>(unicode, instance.PasswordText);
            });
        }
        #endregion

        #region Method shape

        /// <summary>
        /// The behaviour tests below call these private handlers by exact name. A rename or a
        /// changed signature makes GetMethod return null there, and these shape tests report that
        /// directly.
        /// </summary>
        [TestMethod]
        public void ShowPassword_MouseUp_HasExpectedShape()
        {
            MethodInfo method = typeof(PasswordControl).GetMethod(
                "ShowPassword_MouseUp", BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.IsNotNull(method);
            Assert.AreEqual<Type>(typeof(void), method.ReturnType);

            // CollectionAssert.AreEqual is order-sensitive, so (sender, args) must appear in
            // exactly this order.
            var paramTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();
            // MouseUp passes MouseButtonEventArgs, which derives from MouseEventArgs. Parameter
            // contravariance lets a handler with this signature be attached to that event.
            CollectionAssert.AreEqual(
                new[] { typeof(object), typeof(System.Windows.Input.MouseEventArgs) },
                paramTypes);
        }

        [TestMethod]
        public void HiddenPassword_MouseDown_HasExpectedShape()
        {
            MethodInfo method = typeof(PasswordControl).GetMethod(
                "HiddenPassword_MouseDown", BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.IsNotNull(method);
            Assert.AreEqual<Type>(typeof(void), method.ReturnType);

            var paramTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();
            // MouseDown passes MouseButtonEventArgs too, so the same contravariance applies to
            // this handler.
            CollectionAssert.AreEqual(
                new[] { typeof(object), typeof(System.Windows.Input.MouseEventArgs) },
                paramTypes);
        }

        [TestMethod]
        public void PasswordChangedHandler_HasExpectedShape()
        {
            MethodInfo method = typeof(PasswordControl).GetMethod(
                "_passwordBox_PasswordChanged", BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.IsNotNull(method);
            Assert.AreEqual<Type>(typeof(void), method.ReturnType);

            var paramTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();
            // PasswordBox.PasswordChanged is a RoutedEventHandler, which is why the args type is
            // RoutedEventArgs.
            CollectionAssert.AreEqual(
                new[] { typeof(object), typeof(RoutedEventArgs) },
                paramTypes);
        }

        #endregion

        #region Show/Hide behavior (driven via reflection on privates)

        /// <summary>
        /// No template is applied, so the fields set here stand in place of the parts a template
        /// would supply.
        /// </summary>
        [TestMethod]
        public void ShowPassword_MakesPasswordBoxVisible_AndHidesClearTextBox()
        {
            RunOnSta(() =>
            {
                var instance = new PasswordControl();

                // Each element starts in the opposite state from the expected result, so a handler
                // that did nothing would fail both assertions.
                var passwordBox = new PasswordBox { Visibility = Visibility.Hidden };
                var clearTextBox = new TextBox { Visibility = Visibility.Visible };

                PrivateField("_passwordBox").SetValue(instance, passwordBox);
                PrivateField("_clearTextBox").SetValue(instance, clearTextBox);

                MethodInfo show = typeof(PasswordControl).GetMethod(
                    "ShowPassword_MouseUp", BindingFlags.Instance | BindingFlags.NonPublic);
                // The event args are null, so this also shows the handler does not dereference its
                // args.
                show.Invoke(instance, new object[] { instance, null });

                Assert.AreEqual(Visibility.Visible, passwordBox.Visibility);
                // The expected state is Hidden, not Collapsed, so the element keeps its layout
                // space.
                Assert.AreEqual(Visibility.Hidden, clearTextBox.Visibility);
            });
        }

        [TestMethod]
        public void HiddenPassword_MakesPasswordBoxHidden_AndShowsClearTextBox()
        {
            RunOnSta(() =>
            {
                var instance = new PasswordControl();

                var passwordBox = new PasswordBox { Visibility = Visibility.Visible };
                var clearTextBox = new TextBox { Visibility = Visibility.Hidden };

                PrivateField("_passwordBox").SetValue(instance, passwordBox);
                PrivateField("_clearTextBox").SetValue(instance, clearTextBox);

                MethodInfo hide = typeof(PasswordControl).GetMethod(
                    "HiddenPassword_MouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
                // The sender is the control itself and the args are null, the same as in the show
                // test.
                hide.Invoke(instance, new object[] { instance, null });

                Assert.AreEqual(Visibility.Hidden, passwordBox.Visibility);
                // This is the reverse of the show test: the masked box is hidden and the plain
                // TextBox becomes visible.
                Assert.AreEqual(Visibility.Visible, clearTextBox.Visibility);
            });
        }

        [TestMethod]
        public void PasswordChanged_CopiesPasswordToClearTextBox_AndPasswordText()
        {
            RunOnSta(() =>
            {
                var instance = new PasswordControl();

                var passwordBox = new PasswordBox();
                var clearTextBox = new TextBox();

                PrivateField("_passwordBox").SetValue(instance, passwordBox);
                PrivateField("_clearTextBox").SetValue(instance, clearTextBox);

                // Nothing here subscribes the handler to this PasswordBox, so the test invokes it
                // directly below.
                passwordBox.Password = "s3cr3t";

                MethodInfo changed = typeof(PasswordControl).GetMethod(
                    "_passwordBox_PasswordChanged", BindingFlags.Instance | BindingFlags.NonPublic);
                // The sender and the planted field are the same box, so the result does not depend
                // on which one the handler reads.
                changed.Invoke(instance, new object[] { passwordBox, null });

                Assert.AreEqual<string>("s3cr3t", clearTextBox.Text,
                    "Clear text box should mirror PasswordBox.Password.");
                // PasswordText is compared as well as the TextBox, because the handler is expected
                // to update both targets from one password.
                Assert.AreEqual<string>("s3cr3t", instance.PasswordText,
                    "PasswordText should mirror PasswordBox.Password.");
            });
        }

        [TestMethod]
        public void PasswordChanged_WithEmptyPassword_ClearsBothTargets()
        {
            RunOnSta(() =>
            {
                // Both targets start out as "previous", so an empty result proves they were
                // overwritten and did not simply keep a default.
                var instance = new PasswordControl { PasswordText = "previous" };

                var passwordBox = new PasswordBox();
                var clearTextBox = new TextBox { Text = "previous" };

                PrivateField("_passwordBox").SetValue(instance, passwordBox);
                PrivateField("_clearTextBox").SetValue(instance, clearTextBox);

                // Setting an empty password on a new box may change nothing, but the handler is
                // invoked explicitly either way.
                passwordBox.Password = string.Empty;

                MethodInfo changed = typeof(PasswordControl).GetMethod(
                    "_passwordBox_PasswordChanged", BindingFlags.Instance | BindingFlags.NonPublic);
                changed.Invoke(instance, new object[] { passwordBox, null });

                Assert.AreEqual<string>(string.Empty, clearTextBox.Text);
                Assert.AreEqual<string>(string.Empty, instance.PasswordText);
            });
        }

        #endregion

        #region Private template-part fields

        [TestMethod]
        public void PrivateFields_DeclaredWithExpectedTypes_AndDefaultToNull()
        {
            // Types are matched by short Name only, so any class named TextBox, PasswordBox or
            // StackPanel would pass.
            var expected = new (string Name, string TypeName)[]
            {
                ("_clearTextBox", "TextBox"),
                ("_passwordBox", "PasswordBox"),
                ("_stackPanel", "StackPanel"),
            };

            foreach ((string name, string typeName) in expected)
            {
                FieldInfo field = PrivateField(name);
                Assert.IsNotNull(field, $"Expected private instance field '{name}'.");
                // FieldType.Name is the unqualified type name, with no namespace.
                Assert.AreEqual<string>(typeName, field.FieldType.Name);
            }

            // On a freshly constructed (non-templated) instance, the template parts have not been
            // applied, so all three private fields are null until OnApplyTemplate runs.
            RunOnSta(() =>
            {
                // A new instance has no template applied, so nothing has assigned these fields
                // yet.
                var instance = new PasswordControl();

                foreach ((string name, _) in expected)
                {
                    // The discard in the loop above skips the type name, because only the field
                    // values are checked here.
                    Assert.IsNull(PrivateField(name).GetValue(instance),
                        $"Field '{name}' should be null until OnApplyTemplate runs.");
                }
            });
        }
        #endregion

        #region OnApplyTemplate

        [TestMethod]
        public void OnApplyTemplate_IsPublicVirtualOverride_NoArgs()
        {
            // Verify the override's shape: declared on PasswordControl, virtual, no parameters.
            MethodInfo m = typeof(PasswordControl).GetMethod(
                "OnApplyTemplate", BindingFlags.Instance | BindingFlags.Public);

            Assert.IsNotNull(m);
            Assert.AreEqual<Type>(typeof(void), m.ReturnType);
            Assert.AreEqual<int>(0, m.GetParameters().Length);
            // DeclaringType equals PasswordControl only if the class overrides the method itself,
            // not if it inherits FrameworkElement's version.
            Assert.AreEqual<Type>(typeof(PasswordControl), m.DeclaringType);
            // An override reports IsVirtual as true, so this confirms the method takes part in
            // virtual dispatch.
            Assert.IsTrue(m.IsVirtual);
        }

        #endregion
    }
}

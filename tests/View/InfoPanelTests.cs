/*
 * Unit tests for the InfoPanel WPF control that check its type shape, dependency property
 * registrations, private template-part names and fields, and how Header and Description changes
 * show or hide the header and description TextBlocks. Tests that only read metadata run on the
 * test thread, while any test that creates an InfoPanel wraps its body in RunOnSta. Private
 * members are reached through reflection: PrivateField reads fields, and TextBlocks are written
 * straight into tbHeader and tbDescr so the change callbacks see a template part without any
 * template being applied. The behaviour tests trace a value sequence through a setter and assert
 * the resulting Visibility after each step.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TelroVo.Kleos.Outlook.View.Controls;

namespace AddIn_Test_Project.Tests.View
{
    /// <summary>
    /// The Windows category lets a test run include or exclude these tests by filter.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class InfoPanelTests
    {
        /// <summary>
        /// Runs the supplied action on a fresh STA thread so that WPF objects (which require an
        /// STA COM apartment) can be instantiated. Any exception thrown inside the action is
        /// marshalled back to the calling test thread and re-raised.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            // The lambda below closes over this local, so an exception assigned on the worker
            // thread is read here after Join returns.
            Exception captured = null;

            var thread = new Thread(() =>
            {
                try
                {
                    // Assertion failures inside the action are exceptions too, so they are
                    // captured and re-raised like any other error.
                    action();
                }
                catch (Exception ex)
                {
                    captured = ex;
                }
            });

            // The apartment state must be set before Start; setting it on a running thread throws.
            thread.SetApartmentState(ApartmentState.STA);
            // As a background thread, a hung action cannot keep the test process alive once the
            // timeout below has failed the test.
            thread.IsBackground = true;
            thread.Start();

            // Join returns false if the thread is still running after 15 seconds; only a true
            // result means the action finished.
            var finished = thread.Join(TimeSpan.FromSeconds(15));
            if (!finished)
            {
                // Assert.Fail throws, so on a timeout the captured exception is never checked.
                Assert.Fail("STA test thread timed out.");
            }

            if (captured != null)
            {
                throw captured;
            }
        }

        /// <summary>
        /// Resolves a private field on <see cref="InfoPanel"/> through reflection. The template
        /// parts are non-public, so reflection is the only practical way to inspect them from a
        /// pure unit test.
        /// </summary>
        private static FieldInfo PrivateField(string name)
        {
            // Returns null when no private instance field has that name, and callers then fail on
            // GetValue or SetValue rather than with an assertion message.
            return typeof(InfoPanel).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        #region Type shape

        [TestMethod]
        public void InfoPanel_IsPublicNonSealed_DerivedFromControl()
        {
            var type = typeof(InfoPanel);

            Assert.IsTrue(type.IsClass);
            Assert.IsTrue(type.IsPublic);
            Assert.IsFalse(type.IsAbstract);
            Assert.IsFalse(type.IsSealed);
            // IsAssignableFrom also accepts indirect subclasses, so any type deriving from Control
            // through an intermediate base passes.
            Assert.IsTrue(typeof(Control).IsAssignableFrom(type));
        }

        [TestMethod]
        public void InfoPanel_HasParameterlessPublicConstructor()
        {
            var ctors = typeof(InfoPanel).GetConstructors();

            // GetConstructors with no flags returns only public instance constructors, so this
            // requires exactly one public constructor and ignores the static one.
            Assert.AreEqual(1, ctors.Length);
            Assert.AreEqual(0, ctors[0].GetParameters().Length);
        }

        #endregion

        #region Instance behaviour

        [TestMethod]
        public void Constructor_SetsSnapsToDevicePixels()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();

                // SnapsToDevicePixels defaults to false, and this bare instance has no style or
                // template applied, so true can only come from the panel's own code.
                Assert.IsTrue(panel.SnapsToDevicePixels, "Constructor should set SnapsToDevicePixels = true.");
            });
        }

        [TestMethod]
        public void StaticConstructor_OverridesDefaultStyleKey_ToOwnType()
        {
            // Force the static constructor to run on this thread (no STA needed to read metadata)
            RuntimeHelpers.RunClassConstructor(typeof(InfoPanel).TypeHandle);

            // Grab the static inherited FrameworkElement.DefaultStyleKeyProperty and check the
            // metadata registered for the class. Its default value must equal the runtime type.
            var dpField = typeof(FrameworkElement).GetField(
                "DefaultStyleKeyProperty",
                BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);

            Assert.IsNotNull(dpField);

            var dp = (DependencyProperty)dpField.GetValue(null);
            // GetMetadata returns the metadata for InfoPanel or its nearest base; without an
            // override the default would not be InfoPanel. The cast throws if the override used
            // plain PropertyMetadata.
            var metadata = (FrameworkPropertyMetadata)dp.GetMetadata(typeof(InfoPanel));
            Assert.IsNotNull(metadata);
            Assert.AreEqual(typeof(InfoPanel), metadata.DefaultValue);
        }

        #endregion

        #region Private constants

        [TestMethod]
        public void PrivateConstants_HaveExpectedTemplatePartNames()
        {
            // Use GetRawConstantValue() to read const string fields without requiring them to be
            // public.
            var expected = new[]
            {
                (Name: "PART_ICON", Value: "PART_Icon"),
                (Name: "PART_HEADER", Value: "PART_Header"),
                (Name: "PART_DESCR", Value: "PART_Descr"),
            };

            foreach (var item in expected)
            {
                // Private const fields are static literals, so Static plus NonPublic finds them
                // and no instance is needed.
                var field = typeof(InfoPanel).GetField(item.Name, BindingFlags.Static | BindingFlags.NonPublic);

                Assert.IsNotNull(field, $"Expected private const '{item.Name}'.");
                // IsLiteral is true for const and false for static readonly, so a readonly field
                // with the same value fails here.
                Assert.IsTrue(field.IsLiteral);
                // GetRawConstantValue reads the literal from metadata, so the value is compared
                // without creating an InfoPanel.
                Assert.AreEqual(item.Value, field.GetRawConstantValue());
            }
        }

        #endregion

        #region Dependency properties

        [TestMethod]
        public void ContextProperty_Metadata_IsCorrect()
        {
            // Reading the static field runs InfoPanel's static initialisation, which registers the
            // property, so no instance or STA thread is needed.
            var dp = InfoPanel.ContextProperty;

            Assert.IsNotNull(dp);
            Assert.AreEqual("Context", dp.Name);
            Assert.AreEqual(typeof(InfoPanelContextEnum), dp.PropertyType);
            Assert.AreEqual(typeof(InfoPanel), dp.OwnerType);
            // DefaultMetadata is the metadata supplied at registration, so this checks the
            // registered default rather than one overridden for a subclass.
            Assert.AreEqual(InfoPanelContextEnum.Message, dp.DefaultMetadata.DefaultValue);
        }

        [TestMethod]
        public void StatusProperty_Metadata_IsCorrect()
        {
            var dp = InfoPanel.StatusProperty;

            Assert.IsNotNull(dp);
            Assert.AreEqual("Status", dp.Name);
            Assert.AreEqual(typeof(InfoPanelStateEnum), dp.PropertyType);
            Assert.AreEqual(typeof(InfoPanel), dp.OwnerType);
            Assert.AreEqual(InfoPanelStateEnum.Info, dp.DefaultMetadata.DefaultValue);
        }

        [TestMethod]
        public void HeaderProperty_Metadata_IsCorrect_WithChangeCallback()
        {
            var dp = InfoPanel.HeaderProperty;

            Assert.IsNotNull(dp);
            Assert.AreEqual("Header", dp.Name);
            Assert.AreEqual(typeof(string), dp.PropertyType);
            Assert.AreEqual(typeof(InfoPanel), dp.OwnerType);

            // For the owner type, GetMetadata returns the registration metadata, which carries
            // both the default and the change callback.
            var metadata = dp.GetMetadata(typeof(InfoPanel));
            // The default is the empty string rather than null, which
            // Defaults_OnFreshInstance_MatchDpDefaults confirms through the CLR getter.
            Assert.AreEqual(string.Empty, metadata.DefaultValue);
            // This only proves some callback is attached; which method it is and what it does are
            // covered by the shape and visibility tests below.
            Assert.IsNotNull(metadata.PropertyChangedCallback, "HeaderProperty should declare an OnHeaderChanged callback.");
        }

        [TestMethod]
        public void DescriptionProperty_Metadata_IsCorrect_WithChangeCallback()
        {
            var dp = InfoPanel.DescriptionProperty;

            Assert.IsNotNull(dp);
            Assert.AreEqual("Description", dp.Name);
            Assert.AreEqual(typeof(string), dp.PropertyType);
            Assert.AreEqual(typeof(InfoPanel), dp.OwnerType);

            var metadata = dp.GetMetadata(typeof(InfoPanel));
            Assert.AreEqual(string.Empty, metadata.DefaultValue);
            Assert.IsNotNull(metadata.PropertyChangedCallback, "DescriptionProperty should declare an OnDescriptionChanged callback.");
        }

        [TestMethod]
        public void Defaults_OnFreshInstance_MatchDpDefaults()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();

                // Each getter reads through GetValue, so these values must match the registered
                // defaults checked above.
                Assert.AreEqual(InfoPanelContextEnum.Message, panel.Context);
                Assert.AreEqual(InfoPanelStateEnum.Info, panel.Status);
                Assert.AreEqual(string.Empty, panel.Header);
                Assert.AreEqual(string.Empty, panel.Description);
            });
        }

        [TestMethod]
        public void Context_GetSet_RoundTripsAllValues()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();
                // Enum.GetValues yields every declared member, so a new enum member is covered
                // here without editing the test.
                var values = Enum.GetValues(typeof(InfoPanelContextEnum)).Cast<InfoPanelContextEnum>();

                foreach (var value in values)
                {
                    panel.Context = value;
                    // A setter that stores nothing or coerces the value would fail on the first
                    // member that differs from the default.
                    Assert.AreEqual(value, panel.Context);
                }
            });
        }

        [TestMethod]
        public void Status_GetSet_RoundTripsAllValues()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();
                var values = Enum.GetValues(typeof(InfoPanelStateEnum)).Cast<InfoPanelStateEnum>();

                foreach (var value in values)
                {
                    panel.Status = value;
                    Assert.AreEqual(value, panel.Status);
                }
            });
        }

        [TestMethod]
        public void Header_GetSet_RoundTripsValue()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();

                panel.Header = "hello";
                Assert.AreEqual("hello", panel.Header);

                // Setting the empty string while tbHeader is null runs the change callback's empty
                // branch with no TextBlock present.
                panel.Header = string.Empty;
                Assert.AreEqual(string.Empty, panel.Header);
            });
        }

        [TestMethod]
        public void Description_GetSet_RoundTripsValue()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();

                panel.Description = "world";
                Assert.AreEqual("world", panel.Description);
            });
        }

        [TestMethod]
        public void Header_NullValue_DoesNotThrow()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();

                // A string dependency property accepts null; tbHeader is still null here, so only
                // the callback path without a template part runs.
                panel.Header = null;
                Assert.IsNull(panel.Header);
            });
        }

        [TestMethod]
        public void Description_NullValue_DoesNotThrow()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();

                panel.Description = null;
                Assert.IsNull(panel.Description);
            });
        }

        [TestMethod]
        public void Header_AssignedBeforeTemplate_DoesNotThrow_WhenTbHeaderIsNull()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();

                // No template is applied, so tbHeader is null.
                Assert.IsNull(PrivateField("tbHeader").GetValue(panel));

                // The change callback fires on this assignment and must skip the TextBlock,
                // because no template has filled tbHeader.
                panel.Header = "set before template";

                Assert.AreEqual("set before template", panel.Header);
            });
        }

        [TestMethod]
        public void Description_AssignedBeforeTemplate_DoesNotThrow_WhenTbDescrIsNull()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();

                Assert.IsNull(PrivateField("tbDescr").GetValue(panel));

                panel.Description = "set before template";

                Assert.AreEqual("set before template", panel.Description);
            });
        }

        [TestMethod]
        public void HeaderChange_TogglesTbHeaderVisibility_WhenTemplatePartIsAvailable()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();

                // Starting Collapsed means the first non-empty value must switch the TextBlock to
                // Visible for the assertion to pass.
                var textBlock = new TextBlock { Visibility = Visibility.Collapsed };
                // Setting the private field puts a TextBlock where the change callback looks,
                // without a template or visual tree.
                PrivateField("tbHeader").SetValue(panel, textBlock);

                panel.Header = "non-empty";
                Assert.AreEqual(Visibility.Visible, textBlock.Visibility);

                // Empty text collapses the block; null with a TextBlock present is not exercised
                // by this test.
                panel.Header = string.Empty;
                Assert.AreEqual(Visibility.Collapsed, textBlock.Visibility);

                // The third step proves the toggle works in both directions rather than only once.
                panel.Header = "back-to-non-empty";
                Assert.AreEqual(Visibility.Visible, textBlock.Visibility);
            });
        }

        [TestMethod]
        public void DescriptionChange_TogglesTbDescrVisibility_WhenTemplatePartIsAvailable()
        {
            RunOnSta(() =>
            {
                var panel = new InfoPanel();

                // Starting Visible means the first assertion would pass even if the callback did
                // nothing; the empty-string step is the one that proves it acts.
                var textBlock = new TextBlock { Visibility = Visibility.Visible };
                PrivateField("tbDescr").SetValue(panel, textBlock);

                panel.Description = "details";
                Assert.AreEqual(Visibility.Visible, textBlock.Visibility);

                // Trace: "details" gives Visible, "" gives Collapsed, "more details" gives Visible
                // again.
                panel.Description = string.Empty;
                Assert.AreEqual(Visibility.Collapsed, textBlock.Visibility);

                panel.Description = "more details";
                Assert.AreEqual(Visibility.Visible, textBlock.Visibility);
            });
        }

        #endregion

        #region Method shape (private helpers and change callbacks)

        [TestMethod]
        public void ManageHeaderVisibility_PrivateMethod_HasExpectedShape()
        {
            // GetMethod by name returns null when absent and throws AmbiguousMatchException if
            // several methods match these flags.
            var method = typeof(InfoPanel).GetMethod(
                "ManageHeaderVisibility",
                BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.IsNotNull(method);
            Assert.AreEqual(typeof(void), method.ReturnType);

            var parameters = method.GetParameters();
            Assert.AreEqual(1, parameters.Length);
            // Only the parameter type is checked, so the method may take the new value or another
            // string, but not the whole event args.
            Assert.AreEqual(typeof(string), parameters[0].ParameterType);
        }

        [TestMethod]
        public void ManageDescriptionVisibility_PrivateMethod_HasExpectedShape()
        {
            var method = typeof(InfoPanel).GetMethod(
                "ManageDescriptionVisibility",
                BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.IsNotNull(method);
            Assert.AreEqual(typeof(void), method.ReturnType);

            var parameters = method.GetParameters();
            Assert.AreEqual(1, parameters.Length);
            Assert.AreEqual(typeof(string), parameters[0].ParameterType);
        }

        [TestMethod]
        public void OnHeaderChanged_PrivateStaticCallback_HasExpectedShape()
        {
            var method = typeof(InfoPanel).GetMethod(
                "OnHeaderChanged",
                BindingFlags.Static | BindingFlags.NonPublic);

            Assert.IsNotNull(method);
            Assert.AreEqual(typeof(void), method.ReturnType);
            // CollectionAssert.AreEqual compares in order, so the parameters must match the
            // PropertyChangedCallback delegate signature exactly.
            CollectionAssert.AreEqual(
                new[] { typeof(DependencyObject), typeof(DependencyPropertyChangedEventArgs) },
                method.GetParameters().Select(p => p.ParameterType).ToArray());
        }

        [TestMethod]
        public void OnDescriptionChanged_PrivateStaticCallback_HasExpectedShape()
        {
            var method = typeof(InfoPanel).GetMethod(
                "OnDescriptionChanged",
                BindingFlags.Static | BindingFlags.NonPublic);

            Assert.IsNotNull(method);
            Assert.AreEqual(typeof(void), method.ReturnType);
            CollectionAssert.AreEqual(
                new[] { typeof(DependencyObject), typeof(DependencyPropertyChangedEventArgs) },
                method.GetParameters().Select(p => p.ParameterType).ToArray());
        }

        #endregion

        #region Private state fields

        [TestMethod]
        public void PrivateFields_DeclaredWithExpectedTypes_AndDefaultToNull()
        {
            var expected = new[]
            {
                (Name: "iconPanel", TypeName: "VectorImage"),
                (Name: "tbHeader", TypeName: "TextBlock"),
                (Name: "tbDescr", TypeName: "TextBlock"),
            };

            foreach (var item in expected)
            {
                // PrivateField looks up instance fields only, so a static field of the same name
                // would not satisfy this check.
                var field = PrivateField(item.Name);

                Assert.IsNotNull(field, $"Expected private instance field '{item.Name}'.");
                // Only the simple type name is compared, so a VectorImage from any namespace
                // passes.
                Assert.AreEqual(item.TypeName, field.FieldType.Name);
            }

            // The declarations above are read from metadata on the test thread; only creating an
            // instance needs the STA thread.
            RunOnSta(() =>
            {
                var panel = new InfoPanel();

                foreach (var item in expected)
                {
                    // A fresh instance has had no template applied, so every template-part field
                    // should still hold its default.
                    Assert.IsNull(PrivateField(item.Name).GetValue(panel),
                        $"Field '{item.Name}' should be null until OnApplyTemplate runs.");
                }
            });
        }

        #endregion

        #region OnApplyTemplate override

        [TestMethod]
        public void OnApplyTemplate_IsPublicVirtualOverride_NoArgs()
        {
            // OnApplyTemplate is overridden from FrameworkElement as public virtual void OnApplyTemplate()
            // with no arguments. Verify the runtime type's method metadata in isolation.
            var method = typeof(InfoPanel).GetMethod(
                "OnApplyTemplate",
                BindingFlags.Public | BindingFlags.Instance);

            Assert.IsNotNull(method);
            Assert.AreEqual(typeof(void), method.ReturnType);
            Assert.AreEqual(0, method.GetParameters().Length);
            // DeclaringType equals InfoPanel only if InfoPanel declares the method itself; an
            // inherited one reports FrameworkElement.
            Assert.AreEqual(typeof(InfoPanel), method.DeclaringType);
            // IsVirtual is true for overrides as well as for the base method, so the DeclaringType
            // check above is what shows InfoPanel supplies its own body.
            Assert.IsTrue(method.IsVirtual);
        }

        #endregion
    }
}

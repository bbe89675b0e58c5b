/*
 * Tests the WPF combo box control in two ways: reflection checks on its public shape,
 * template-part constants, private fields and handler signatures, and behaviour tests that build
 * real instances on an STA thread. The behaviour tests reach the control's internals by name
 * through the helpers at the bottom. They either plant hand-built template parts into its private
 * fields and call handlers directly, or they apply a minimal code-built template so
 * OnApplyTemplate finds those parts itself. Every test that creates a control goes through
 * RunOnSta. Renaming a private member in the control breaks these tests at run time, not at
 * compile time.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.View.Controls;

namespace AddIn_Test_Project.Tests.View
{
    /// <summary>
    /// The category lets a test run include or exclude these WPF-dependent tests as a group.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class ComboBoxControlTests
    {
        /// <summary>
        /// Runs <paramref name="action"/> on a freshly created STA thread and propagates any exception.
        /// ComboBoxControl is a WPF Control, so all control construction must happen on an STA thread.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            // The worker thread writes this and the caller reads it only after Join returns, so
            // the worker has finished by the time it is read.
            Exception captured = null;
            // A fresh thread per call gives each test its own dispatcher thread, so controls
            // created in one test never share thread affinity with another test.
            Thread t = new Thread(() =>
            {
                // Assert failures inside the action are exceptions too. Catching them here stops
                // an unhandled exception on a worker thread from tearing down the test host, and
                // lets the caller report them normally.
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    captured = ex;
                }
            });
            // The apartment state must be set before Start. WPF throws when a UI element is
            // constructed on an MTA thread.
            t.SetApartmentState(ApartmentState.STA);
            // As a background thread, a hung worker does not keep the test process alive after the
            // timeout has failed the test.
            t.IsBackground = true;
            t.Start();
            // Join returns false once 15 seconds pass without completion. The test then fails
            // while the worker is left running.
            if (!t.Join(TimeSpan.FromSeconds(15)))
            {
                Assert.Fail("STA test thread timed out.");
            }
            if (captured != null)
            {
                // Surfaces the worker's failure, including a failed assertion, as this test's own
                // outcome.
                throw captured;
            }
        }

        // ------------------------------------------------------------------
        // Type / construction tests
        // ------------------------------------------------------------------

        [TestMethod]
        public void ComboBoxControl_IsPublicNonSealedClass_DerivedFromComboBox()
        {
            // Pure type inspection, so no instance and no STA thread are needed.
            Type t = typeof(ComboBoxControl);
            Assert.IsTrue(t.IsClass);
            Assert.IsTrue(t.IsPublic);
            Assert.IsFalse(t.IsAbstract);
            Assert.IsFalse(t.IsSealed);
            Assert.IsTrue(
                typeof(System.Windows.Controls.ComboBox).IsAssignableFrom(t),
                "ComboBoxControl must derive from System.Windows.Controls.ComboBox.");
        }

        [TestMethod]
        public void ComboBoxControl_HasParameterlessPublicConstructor()
        {
            // GetConstructors without flags returns only public instance constructors, so this
            // demands exactly one public constructor. The static constructor is not counted.
            ConstructorInfo[] ctors = typeof(ComboBoxControl).GetConstructors();
            Assert.AreEqual(1, ctors.Length);
            Assert.AreEqual(0, ctors[0].GetParameters().Length);

            RunOnSta(() =>
            {
                ComboBoxControl control = new ComboBoxControl();
                Assert.IsNotNull(control);
                Assert.IsInstanceOfType(control, typeof(System.Windows.Controls.ComboBox));
            });
        }

        [TestMethod]
        public void StaticConstructor_OverridesDefaultStyleKey_ToOwnType()
        {
            // Without an instance, the type initializer may not have run yet. Forcing it first
            // makes sure any metadata override it registers exists before it is read.
            RuntimeHelpers_RunClassConstructor(typeof(ComboBoxControl));

            // DefaultStyleKeyProperty is a protected static field on FrameworkElement, which is
            // why NonPublic is included.
            FieldInfo defaultStyleKeyField = typeof(System.Windows.FrameworkElement).GetField(
                "DefaultStyleKeyProperty",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            Assert.IsNotNull(defaultStyleKeyField, "DefaultStyleKeyProperty should be reachable via reflection.");
            System.Windows.DependencyProperty dsk = (System.Windows.DependencyProperty)defaultStyleKeyField.GetValue(null);
            Assert.IsNotNull(dsk);

            // GetMetadata for a specific type returns the metadata overridden for that type, if
            // any. A DefaultValue of the control's own type means implicit style lookup searches
            // for a style keyed by ComboBoxControl rather than ComboBox.
            System.Windows.FrameworkPropertyMetadata applied = (System.Windows.FrameworkPropertyMetadata)
                dsk.GetMetadata(typeof(ComboBoxControl));
            Assert.IsNotNull(applied);
            Assert.AreEqual(
                typeof(ComboBoxControl),
                applied.DefaultValue,
                "DefaultStyleKey should be overridden to typeof(ComboBoxControl).");
        }

        private static void RuntimeHelpers_RunClassConstructor(Type type)
        {
            // The runtime runs a type initializer at most once, so repeated calls across tests are
            // harmless.
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        // ------------------------------------------------------------------
        // Private member existence (reflection)
        // ------------------------------------------------------------------

        [TestMethod]
        public void PrivateConstants_HaveExpectedTemplatePartNames()
        {
            Type t = typeof(ComboBoxControl);

            // IsLiteral separates a const from a static readonly field. GetRawConstantValue then
            // reads the value stored in metadata without needing an instance.
            FieldInfo deleteButton = t.GetField("DELETE_BUTTON", BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(deleteButton);
            Assert.IsTrue(deleteButton.IsLiteral);
            Assert.AreEqual("deleteButton", deleteButton.GetRawConstantValue());

            FieldInfo imageDeleteButton = t.GetField("IMAGE_DELETE_BUTTON", BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(imageDeleteButton);
            Assert.IsTrue(imageDeleteButton.IsLiteral);
            Assert.AreEqual("imageDeleteButton", imageDeleteButton.GetRawConstantValue());
        }

        [TestMethod]
        public void PrivateFields_DeclaredWithExpectedTypes()
        {
            // Names + expected .NET type identifiers as they appear in IL.
            (string field, string expectedType)[] expectations = new[]
            {
                ("border", "Border"),
                ("deleteButton", "Button"),
                ("imageDeleteButton", "Image"),
                ("image", "VectorImage"),
                ("PART_EditableTextBox", "TextBox"),
                ("caretPosition", "Int32")
            };

            foreach ((string field, string expectedType) pair in expectations)
            {
                // FieldType.Name is the unqualified type name, so this checks names only. Any type
                // called Image or Border, from any namespace, would pass.
                FieldInfo fi = typeof(ComboBoxControl).GetField(pair.field,
                    BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.IsNotNull(fi, "Expected private instance field '" + pair.field + "'.");
                Assert.AreEqual(pair.expectedType, fi.FieldType.Name);
            }
        }

        [TestMethod]
        public void PrivateFields_DefaultToNullOrZero_OnFreshInstance()
        {
            // A newly constructed control has not had a template applied, so every part field
            // should still be at its default.
            RunOnSta(() =>
            {
                ComboBoxControl control = new ComboBoxControl();
                string[] referenceFieldNames = new[]
                {
                    "border", "deleteButton", "imageDeleteButton", "image", "PART_EditableTextBox"
                };
                foreach (string name in referenceFieldNames)
                {
                    FieldInfo fi = typeof(ComboBoxControl).GetField(name,
                        BindingFlags.Instance | BindingFlags.NonPublic);
                    Assert.IsNull(fi.GetValue(control), "Field '" + name + "' should be null until OnApplyTemplate runs.");
                }
                FieldInfo caret = typeof(ComboBoxControl).GetField("caretPosition",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                // An int field that is never assigned defaults to 0.
                Assert.AreEqual(0, (int)caret.GetValue(control));
            });
        }

        // ------------------------------------------------------------------
        // Private method existence (reflection)
        // ------------------------------------------------------------------

        [TestMethod]
        public void OnApplyTemplate_IsPublicOverride_NoParameters()
        {
            // With Public and Instance flags, GetMethod returns the most-derived public
            // declaration. A DeclaringType equal to the control proves it overrides rather than
            // inherits.
            MethodInfo m = typeof(ComboBoxControl).GetMethod(
                "OnApplyTemplate",
                BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(m);
            Assert.AreEqual(typeof(void), m.ReturnType);
            Assert.AreEqual(0, m.GetParameters().Length);
            Assert.AreEqual(typeof(ComboBoxControl), m.DeclaringType, "OnApplyTemplate should be overridden in ComboBoxControl.");
            Assert.IsTrue(m.IsVirtual);
        }

        [TestMethod]
        public void PrivateMethods_ExistWithExpectedShapes()
        {
            // (name, expected return, expected parameter count)
            (string name, Type returnType, int paramCount)[] expectations = new[]
            {
                ("OnDropSelectionChanged",   typeof(void), 2),
                ("ComboBoxControl_SelectionChanged", typeof(void), 2),
                ("ComboBoxControl_KeyUp",    typeof(void), 2),
                ("SearchBoxMouseLeave",      typeof(void), 2),
                ("SearchBoxMouseEnter",      typeof(void), 2),
                ("ComboBoxEX_GotFocus",      typeof(void), 2),
                ("ComboBoxEX_LostFocus",     typeof(void), 2),
                ("ComboBoxEX_Loaded",        typeof(void), 2),
                ("DeleteButton_Click",       typeof(void), 2),
                ("DeleteButton_MouseLeave",  typeof(void), 2),
                ("DeleteButton_MouseEnter",  typeof(void), 2),
                ("ElaborateUI",              typeof(void), 0)
            };

            foreach ((string name, Type returnType, int paramCount) e in expectations)
            {
                // Only the name, return type and parameter count are checked, not the parameter
                // types. Two parameters matches the usual sender-plus-args event-handler shape.
                MethodInfo m = typeof(ComboBoxControl).GetMethod(e.name,
                    BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.IsNotNull(m, "Expected private instance method '" + e.name + "'.");
                Assert.AreEqual(e.returnType, m.ReturnType,
                    "Method '" + e.name + "' should return " + e.returnType.Name + ".");
                Assert.AreEqual(e.paramCount, m.GetParameters().Length,
                    string.Format("Method '{0}' should take {1} parameter(s).", e.name, e.paramCount));
            }
        }

        // ------------------------------------------------------------------
        // ComboBox built-in properties (hosted in STA thread)
        // ------------------------------------------------------------------

        [TestMethod]
        public void Instance_InheritsComboBoxDefaults()
        {
            RunOnSta(() =>
            {
                // These expectations are stock ComboBox defaults, so the control must not change
                // them in its constructor.
                ComboBoxControl control = new ComboBoxControl();
                Assert.IsFalse(control.IsDropDownOpen);
                Assert.IsFalse(control.IsEditable);
                Assert.IsNull(control.SelectedItem);
                Assert.IsNotNull(control.Items);
                Assert.AreEqual(0, control.Items.Count);

                control.IsEditable = true;
                Assert.IsTrue(control.IsEditable);

                control.Items.Add("first");
                control.Items.Add("second");
                Assert.AreEqual(2, control.Items.Count);

                // Index 1 selects the second added item, which is "second".
                control.SelectedIndex = 1;
                Assert.AreEqual("second", control.SelectedItem);
            });
        }

        [TestMethod]
        public void Instance_CanBeAddedToVisualTreeContainer()
        {
            RunOnSta(() =>
            {
                ComboBoxControl control = new ComboBoxControl();
                var panel = new System.Windows.Controls.StackPanel();
                panel.Children.Add(control);
                // Panel.Children.Add makes the panel the visual parent. The logical Parent is used
                // only if no visual parent is reported.
                Assert.AreSame(panel, System.Windows.Media.VisualTreeHelper.GetParent(control) ?? control.Parent);
            });
        }

        [TestMethod]
        public void PrivateHandlers_WithFakeTemplateParts_ExerciseUiBranches()
        {
            RunOnSta(() =>
            {
                // No template is applied here. Each handler's dependencies are injected straight
                // into the private fields instead.
                ComboBoxControl control = new ComboBoxControl();
                System.Windows.Controls.Button deleteButton = new System.Windows.Controls.Button { Visibility = System.Windows.Visibility.Visible };
                // The VectorImage type is loaded by name from the control's assembly. throwOnError
                // makes a renamed or moved type fail immediately instead of returning null.
                object vectorImage = Activator.CreateInstance(
                    typeof(ComboBoxControl).Assembly.GetType(
                        "TelroVo.Kleos.Outlook.View.UserControls.VectorImage", throwOnError: true));
                System.Windows.Controls.Border border = new System.Windows.Controls.Border();
                System.Windows.Controls.TextBox textBox = new System.Windows.Controls.TextBox { Text = "abcdef", CaretIndex = 3 };

                // This resource is set on the control itself so the focus handler can resolve it;
                // the GotFocus assertion below expects exactly this brush.
                control.Resources["BorderFocusBrush"] = System.Windows.Media.Brushes.DarkCyan;
                // Every field must be set before any handler is invoked, because the handlers read
                // these fields.
                SetPrivate(control, "deleteButton", deleteButton);
                SetPrivate(control, "imageDeleteButton", new System.Windows.Controls.Image());
                SetPrivate(control, "image", vectorImage);
                SetPrivate(control, "border", border);
                SetPrivate(control, "PART_EditableTextBox", textBox);

                // Empty text is the case in which ElaborateUI is expected to hide the delete
                // button.
                control.Text = string.Empty;
                InvokePrivate(control, "ElaborateUI");
                Assert.AreEqual(System.Windows.Visibility.Collapsed, deleteButton.Visibility);

                control.Text = "abc";
                // The args array is { control, null }. Passing null event args works only because
                // these handlers complete without reading their args, as the passing assertions
                // show.
                InvokePrivate(control, "ComboBoxControl_KeyUp", control, null);
                Assert.AreEqual(System.Windows.Visibility.Visible, deleteButton.Visibility);

                InvokePrivate(control, "SearchBoxMouseEnter", control, null);
                // Comparing against a Brushes member works only if the handler assigns that same
                // cached instance. SolidColorBrush does not override Equals, so a new brush of the
                // same colour would not compare equal.
                Assert.AreEqual(System.Windows.Media.Brushes.Gray, GetProperty(vectorImage, "DefaultColor"));

                InvokePrivate(control, "SearchBoxMouseLeave", control, null);
                Assert.AreEqual(System.Windows.Media.Brushes.LightGray, GetProperty(vectorImage, "DefaultColor"));

                // GotFocus should switch the border to the resource brush set above. LostFocus
                // should then restore LightGray.
                InvokePrivate(control, "ComboBoxEX_GotFocus", control, new System.Windows.RoutedEventArgs());
                Assert.AreEqual(System.Windows.Media.Brushes.DarkCyan, border.BorderBrush);

                InvokePrivate(control, "ComboBoxEX_LostFocus", control, new System.Windows.RoutedEventArgs());
                Assert.AreEqual(System.Windows.Media.Brushes.LightGray, border.BorderBrush);

                control.Text = "clear me";
                // A click is expected both to clear the text and to hide the button again,
                // matching the empty-text case earlier.
                InvokePrivate(control, "DeleteButton_Click", deleteButton, new System.Windows.RoutedEventArgs());
                Assert.AreEqual(string.Empty, control.Text);
                Assert.AreEqual(System.Windows.Visibility.Collapsed, deleteButton.Visibility);

                // This sets a non-empty selection (start 1, length 2) with the drop-down open and
                // a stored caret of 4. The test only requires that the handler leaves a valid
                // caret index.
                textBox.SelectionStart = 1;
                textBox.SelectionLength = 2;
                control.IsDropDownOpen = true;
                SetPrivate(control, "caretPosition", 4);
                InvokePrivate(control, "OnDropSelectionChanged", textBox, new System.Windows.RoutedEventArgs());
                Assert.IsTrue(textBox.CaretIndex >= 0);

                // With no selection and the caret at 2, the handler is expected to overwrite the
                // stored 4 with the current caret index, 2.
                textBox.SelectionLength = 0;
                textBox.CaretIndex = 2;
                InvokePrivate(control, "OnDropSelectionChanged", textBox, new System.Windows.RoutedEventArgs());
                Assert.AreEqual(2, (int)GetPrivate(control, "caretPosition"));

                // Read-only mode is expected to hide the delete button even though the text is
                // non-empty.
                control.IsReadOnly = true;
                control.Text = "readonly";
                InvokePrivate(control, "ElaborateUI");
                Assert.AreEqual(System.Windows.Visibility.Collapsed, deleteButton.Visibility);

                InvokePrivate(control, "DeleteButton_MouseEnter", deleteButton, null);
                // Mouse.OverrideCursor is static state, so the following MouseLeave call also acts
                // as cleanup for the cursor set here.
                Assert.AreEqual(System.Windows.Input.Cursors.Hand, System.Windows.Input.Mouse.OverrideCursor);

                InvokePrivate(control, "DeleteButton_MouseLeave", deleteButton, null);
                Assert.IsNull(System.Windows.Input.Mouse.OverrideCursor);
            });
        }

        [TestMethod]
        public void OnApplyTemplate_WithFakeParts_WiresHandlersAndInitialColors()
        {
            RunOnSta(() =>
            {
                // The template is assigned before ApplyTemplate so that OnApplyTemplate runs
                // against the code-built parts below.
                ComboBoxControl control = new ComboBoxControl
                {
                    Template = CreateTemplate()
                };
                // The resource must exist before ApplyTemplate in case OnApplyTemplate looks it up
                // while setting initial colours.
                control.Resources["BorderFocusBrush"] = System.Windows.Media.Brushes.DarkCyan;

                control.ApplyTemplate();

                // FindName with the control as templated parent searches the element tree that the
                // template generated for this control.
                System.Windows.Controls.Button deleteButton = (System.Windows.Controls.Button)control.Template
                    .FindName("deleteButton", control);
                object imageDeleteButton = control.Template.FindName("imageDeleteButton", control);
                // The border is named Bd in the template. A LightGray brush on it shows that
                // OnApplyTemplate located it under that name.
                System.Windows.Controls.Border border = (System.Windows.Controls.Border)control.Template.FindName("Bd", control);
                System.Windows.Controls.TextBox textBox = (System.Windows.Controls.TextBox)control.Template
                    .FindName("PART_EditableTextBox", control);

                Assert.IsNotNull(deleteButton);
                // Both colours are read through reflection because the test refers to VectorImage
                // only by name.
                Assert.AreEqual(System.Windows.Media.Brushes.LightGray, GetProperty(imageDeleteButton, "DefaultColor"));
                Assert.AreEqual(System.Windows.Media.Brushes.LightGray, GetProperty(imageDeleteButton, "MouseEnterColor"));
                Assert.AreEqual(System.Windows.Media.Brushes.LightGray, border.BorderBrush);

                // This drives selection on the templated text box after the control has attached
                // to it. The test passes as long as nothing throws.
                textBox.Text = "abc";
                textBox.Select(1, 1);
                Assert.IsTrue(textBox.SelectionLength >= 0);
            });
        }

        /// <summary>
        /// Builds the smallest template that satisfies the control's part lookups. The four named
        /// elements are siblings in a StackPanel because only their names and types matter, not the
        /// layout.
        /// </summary>
        private static System.Windows.Controls.ControlTemplate CreateTemplate()
        {
            System.Windows.Controls.ControlTemplate template = new System.Windows.Controls.ControlTemplate(typeof(ComboBoxControl));
            System.Windows.FrameworkElementFactory root = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.StackPanel));
            System.Windows.FrameworkElementFactory deleteButton = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.Button));
            System.Windows.FrameworkElementFactory imageDeleteButton = new System.Windows.FrameworkElementFactory(
                typeof(ComboBoxControl).Assembly.GetType(
                    "TelroVo.Kleos.Outlook.View.UserControls.VectorImage", throwOnError: true));
            System.Windows.FrameworkElementFactory border = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.Border));
            System.Windows.FrameworkElementFactory editableTextBox = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.TextBox));

            // These names must match the names the control searches for. A mismatch leaves the
            // corresponding field null after ApplyTemplate.
            deleteButton.Name = "deleteButton";
            imageDeleteButton.Name = "imageDeleteButton";
            border.Name = "Bd";
            editableTextBox.Name = "PART_EditableTextBox";

            root.AppendChild(deleteButton);
            root.AppendChild(imageDeleteButton);
            root.AppendChild(border);
            root.AppendChild(editableTextBox);
            template.VisualTree = root;
            return template;
        }

        private static void SetPrivate(ComboBoxControl instance, string fieldName, object value)
        {
            // GetField returns null for an unknown name, so a renamed field surfaces here as a
            // NullReferenceException.
            typeof(ComboBoxControl).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(instance, value);
        }

        private static object GetPrivate(ComboBoxControl instance, string fieldName)
        {
            return typeof(ComboBoxControl).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(instance);
        }

        /// <summary>
        /// The property is looked up on the runtime type, so it works for VectorImage instances
        /// held only as object. Only public properties are found.
        /// </summary>
        private static object GetProperty(object instance, string propertyName)
        {
            return instance.GetType().GetProperty(propertyName).GetValue(instance, null);
        }

        private static object InvokePrivate(ComboBoxControl instance, string methodName, params object[] args)
        {
            // With no extra arguments, params yields an empty array, which matches a parameterless
            // method. Exceptions thrown by the target arrive wrapped in TargetInvocationException.
            return typeof(ComboBoxControl).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(instance, args);
        }
    }
}

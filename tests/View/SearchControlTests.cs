/*
 * Exercises SearchControl from the test side: its public dependency-property surface, property
 * round trips, the filter list flag, and private event handlers reached through reflection. Most
 * tests run their body on a dedicated STA thread through RunOnSta, because WPF elements must be
 * created and used on a single-threaded apartment thread. InvokePrivate calls private handlers and
 * SetPrivate sets private fields. Both look up SearchControl members by name, so renaming those
 * members breaks the tests at run time rather than at compile time. One test applies a minimal
 * template built in code by CreateTemplate to check how the control finds and wires its named
 * parts.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;
using TelroVo.Kleos.Outlook.View.Controls;

namespace AddIn_Test_Project.Tests.View
{
    [TestClass]
    [TestCategory("Windows")]
    public class SearchControlTests
    {
        [TestMethod]
        public void SearchControl_IsPublicControl_WithExpectedDependencyProperties()
        {
            // Needs no STA thread: it only reads type metadata and static dependency-property
            // fields, and creates no element.
            Type controlType = typeof(SearchControl);

            Assert.IsTrue(controlType.IsPublic);
            Assert.IsTrue(typeof(Control).IsAssignableFrom(controlType));
            Assert.AreEqual(typeof(string), SearchControl.TextSearchProperty.PropertyType);
            Assert.AreEqual(typeof(string), SearchControl.WatermarkTextProperty.PropertyType);
            Assert.AreEqual(typeof(ImageSource), SearchControl.imageSearchProperty.PropertyType);
            Assert.AreEqual(typeof(Visibility), SearchControl.VisibilityButtonProperty.PropertyType);
            Assert.AreEqual(typeof(Visibility), SearchControl.VisibilityButtonFolderProperty.PropertyType);
        }

        [TestMethod]
        public void SearchControl_DependencyProperties_RoundTrip()
        {
            // Each value goes through a dependency property and its CLR wrapper, so reading it
            // back checks that the two agree. AreSame on the image requires the very same instance
            // back, not an equal one.
            RunOnSta(() =>
            {
                SearchControl control = new SearchControl();
                DrawingImage image = new DrawingImage();

                control.TextSearch = "needle";
                control.WatermarkText = "watermark";
                control.ImageSearch = image;
                control.VisibilityButton = Visibility.Visible;
                control.VisibilityButtonFolder = Visibility.Hidden;

                Assert.AreEqual("needle", control.TextSearch);
                Assert.AreEqual("watermark", control.WatermarkText);
                Assert.AreSame(image, control.ImageSearch);
                Assert.AreEqual(Visibility.Visible, control.VisibilityButton);
                Assert.AreEqual(Visibility.Hidden, control.VisibilityButtonFolder);
            });
        }

        [TestMethod]
        public void FilterDataSource_Setter_MarksListAsHavingItems()
        {
            RunOnSta(() =>
            {
                SearchControl control = new SearchControl();
                // A fresh control reports no items. Assigning FilterDataSource, here one entry
                // whose Value holds two comma-joined extensions, is expected to flip
                // ListBoxHasItems to true.
                Assert.IsFalse(control.ListBoxHasItems);

                control.FilterDataSource = new FilterItem[]
                {
                    new FilterItem { Value = "pdf,msg" }
                };

                Assert.IsTrue(control.ListBoxHasItems);
                Assert.IsNotNull(control.FilterDataSource);
            });
        }

        [TestMethod]
        public void PrivateTextChangedHandler_UpdatesTextSearch()
        {
            RunOnSta(() =>
            {
                SearchControl control = new SearchControl();
                TextBoxEX textBox = new TextBoxEX { Text = "typed" };

                // The handler is called with null event args, so it can only use the sender. The
                // test expects TextSearch to take the sender's Text.
                InvokePrivate(control, "_textBoxEX_TextChanged", textBox, null);

                Assert.AreEqual("typed", control.TextSearch);
            });
        }

        [TestMethod]
        public void FilterAndMouseWheelHandlers_TogglePopupOpenState()
        {
            RunOnSta(() =>
            {
                SearchControl control = new SearchControl();
                Popup popup = new Popup();
                // No template is applied in this test, so the popup is placed in the private field
                // directly for the handlers to use.
                SetPrivate(control, "_popUp", popup);

                // The filter button handler is expected to open the popup. The mouse wheel
                // handler, given the popup as sender and null args, is expected to close it again.
                InvokePrivate(control, "FilterButton_Click", new Button(), new RoutedEventArgs());
                Assert.IsTrue(popup.IsOpen);

                InvokePrivate(control, "MouseWheelEvent", popup, null);
                Assert.IsFalse(popup.IsOpen);
            });
        }

        [TestMethod]
        public void OnApplyTemplate_WithFakeParts_WiresEventsAndAppliesVisibility()
        {
            RunOnSta(() =>
            {
                // Template is set in the initializer together with the initial values, so all of
                // them are in place when ApplyTemplate runs below.
                SearchControl control = new SearchControl
                {
                    TextSearch = "initial",
                    VisibilityButton = Visibility.Collapsed,
                    VisibilityButtonFolder = Visibility.Visible,
                    Template = CreateTemplate()
                };
                bool clickRaised = false;
                control.Click += (sender, args) => clickRaised = true;

                control.ApplyTemplate();

                // FindName with the control as templated parent resolves the parts built by
                // CreateTemplate, so these names must match the ones given there.
                TextBoxEX textBox = (TextBoxEX)control.Template.FindName("SearchTextBox", control);
                Button filterButton = (Button)control.Template.FindName("FilterButton", control);
                Button folderButton = (Button)control.Template.FindName("FolderButton", control);
                Popup popup = (Popup)control.Template.FindName("pUpExtention", control);

                Assert.AreEqual("initial", textBox.Text);
                Assert.AreEqual(Visibility.Collapsed, filterButton.Visibility);
                Assert.AreEqual(Visibility.Visible, folderButton.Visibility);
                // With VisibilityButton collapsed, the test expects the text box to span two grid
                // columns. The StackPanel ignores this attached value, so only the value itself is
                // checked.
                Assert.AreEqual(2, (int)textBox.GetValue(Grid.ColumnSpanProperty));

                // Text typed into the template's text box after wiring is expected to flow back
                // into TextSearch.
                textBox.Text = "changed";
                Assert.AreEqual("changed", control.TextSearch);

                // Applying the template must leave the popup closed and must not raise Click.
                Assert.IsFalse(popup.IsOpen);

                Assert.IsFalse(clickRaised);
            });
        }

        [TestMethod]
        public void OnClick_RaisesPublicClickEvent()
        {
            RunOnSta(() =>
            {
                SearchControl control = new SearchControl();
                bool raised = false;
                control.Click += (sender, args) =>
                {
                    raised = true;
                    Assert.AreSame(control, sender);
                    Assert.AreEqual(SearchControl.ClickEvent, args.RoutedEvent);
                };

                // The private OnClick is called with an unrelated Button as sender. It should
                // still raise Click with the control as sender and ClickEvent as the routed event.
                // The asserts inside the handler run on the STA thread, and their failures reach
                // the caller through RunOnSta.
                InvokePrivate(control, "OnClick", new Button(), new RoutedEventArgs());

                Assert.IsTrue(raised);
            });
        }

        /// <summary>
        /// Builds a ControlTemplate in code: a StackPanel holding a TextBoxEX, two Buttons and a
        /// Popup, under the part names the template test queries. This lets OnApplyTemplate run
        /// without the control's XAML template.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            ControlTemplate template = new ControlTemplate(typeof(SearchControl));
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            FrameworkElementFactory textBox = new FrameworkElementFactory(typeof(TextBoxEX));
            FrameworkElementFactory filterButton = new FrameworkElementFactory(typeof(Button));
            FrameworkElementFactory folderButton = new FrameworkElementFactory(typeof(Button));
            FrameworkElementFactory popup = new FrameworkElementFactory(typeof(Popup));

            textBox.Name = "SearchTextBox";
            filterButton.Name = "FilterButton";
            folderButton.Name = "FolderButton";
            popup.Name = "pUpExtention";

            panel.AppendChild(textBox);
            panel.AppendChild(filterButton);
            panel.AppendChild(folderButton);
            panel.AppendChild(popup);
            template.VisualTree = panel;
            return template;
        }

        private static void SetPrivate(object instance, string fieldName, object value)
        {
            // GetField returns null for an unknown name, so a misspelled or renamed field shows up
            // here as a NullReferenceException.
            typeof(SearchControl).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(instance, value);
        }

        private static object InvokePrivate(object instance, string methodName, params object[] args)
        {
            // A missing method name gives a null MethodInfo and a NullReferenceException. Any
            // exception thrown by the target arrives wrapped in a TargetInvocationException.
            MethodInfo method = typeof(SearchControl).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            return method.Invoke(instance, args);
        }

        /// <summary>
        /// Runs the action on a new STA thread and waits up to 15 seconds. An exception thrown
        /// inside, including a failed Assert, is stored and rethrown on the test thread so the
        /// framework reports it.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            Exception captured = null;
            Thread thread = new Thread(() =>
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
            // Marked as background so a thread still running after the timeout does not keep the
            // test process alive.
            thread.IsBackground = true;
            thread.Start();
            // On timeout, Assert.Fail throws here, before any captured exception is checked.
            if (!thread.Join(TimeSpan.FromSeconds(15)))
            {
                Assert.Fail("STA test thread timed out.");
            }
            if (captured != null)
            {
                throw captured;
            }
        }
    }
}

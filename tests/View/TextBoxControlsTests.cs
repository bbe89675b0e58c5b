/*
 * Unit tests for the TextBoxEX and TextBoxControl search-box controls, with each test body run on
 * its own STA thread because WPF elements require one. Most tests skip the template. They use
 * reflection to put fresh elements into the controls' private part fields and then call private
 * handlers such as ElaborateUI and DeleteButton_Click directly. Visibility, brush and cursor
 * results are read back through the same reflection helpers. Two tests instead build a real
 * ControlTemplate in code and call ApplyTemplate. They check that the named parts are found and
 * given their first state.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.View.Controls;

namespace AddIn_Test_Project.Tests.View
{
    [TestClass]
    [TestCategory("Windows")]
    public class TextBoxControlsTests
    {
        /// <summary>
        /// Runs the action on a new STA thread and blocks for up to 15 seconds. An exception from
        /// the action is stored and thrown again on the calling thread, so MSTest sees assertion
        /// failures raised inside the worker.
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
            // As a background thread, a worker that hangs past the timeout does not keep the test
            // process alive.
            thread.IsBackground = true;
            thread.Start();

            if (!thread.Join(TimeSpan.FromSeconds(15)))
                Assert.Fail("STA test thread timed out.");

            if (captured != null)
                throw captured;
        }

        [TestMethod]
        public void TextBoxEX_WaterMarkText_RoundTripsThroughDependencyProperty()
        {
            RunOnSta(() =>
            {
                var textBox = new TextBoxEX();

                textBox.WaterMarkText = "Search";

                Assert.AreEqual("Search", textBox.WaterMarkText);
                // Reading through GetValue shows that the CLR property is backed by the registered
                // dependency property and not by a plain field.
                Assert.AreEqual("Search", textBox.GetValue(TextBoxEX.WaterMarkTextProperty));
            });
        }

        [TestMethod]
        public void TextBoxEX_ElaborateUI_TogglesTemplatePartVisibility()
        {
            RunOnSta(() =>
            {
                // The helper fills the private part fields, so ElaborateUI can run with no
                // template and no visual tree.
                var textBox = CreateTextBoxEX();
                textBox.Text = string.Empty;

                InvokeInstance(textBox, "ElaborateUI");

                Assert.AreEqual(Visibility.Collapsed, GetPrivate<Button>(textBox, "deleteButton").Visibility);
                Assert.AreEqual(Visibility.Visible, GetPrivate<TextBlock>(textBox, "searchTextBlock").Visibility);
                Assert.AreEqual(Visibility.Visible, GetPrivate<Image>(textBox, "magnifyingGlass").Visibility);

                textBox.Text = "value";
                InvokeInstance(textBox, "ElaborateUI");

                Assert.AreEqual(Visibility.Visible, GetPrivate<Button>(textBox, "deleteButton").Visibility);
                Assert.AreEqual(Visibility.Collapsed, GetPrivate<TextBlock>(textBox, "searchTextBlock").Visibility);
                Assert.AreEqual(Visibility.Collapsed, GetPrivate<Image>(textBox, "magnifyingGlass").Visibility);

                // The text is still "value" here. The assertion below expects the delete button to
                // hide for a read-only box whether or not text is present.
                textBox.IsReadOnly = true;
                InvokeInstance(textBox, "ElaborateUI");

                Assert.AreEqual(Visibility.Collapsed, GetPrivate<Button>(textBox, "deleteButton").Visibility);
            });
        }

        [TestMethod]
        public void TextBoxEX_DeleteButtonClick_ClearsTextAndShowsSearchTextBlock()
        {
            RunOnSta(() =>
            {
                var textBox = CreateTextBoxEX();
                textBox.Text = "value";
                // Collapsing the text block first means a Visible result can only come from the
                // click handler.
                GetPrivate<TextBlock>(textBox, "searchTextBlock").Visibility = Visibility.Collapsed;

                // The handler is called directly with a throwaway sender and plain
                // RoutedEventArgs. No routed event is raised.
                InvokeInstance(textBox, "DeleteButton_Click", new Button(), new RoutedEventArgs());

                Assert.AreEqual(string.Empty, textBox.Text);
                Assert.AreEqual(Visibility.Visible, GetPrivate<TextBlock>(textBox, "searchTextBlock").Visibility);
            });
        }

        [TestMethod]
        public void TextBoxEX_FocusHandlers_UpdateTemplatePartState()
        {
            RunOnSta(() =>
            {
                var textBox = CreateTextBoxEX();
                // The brush is stored in the control's own resources, and the assertion after
                // GotFocus expects the image's DefaultColor to come from the BorderFocusBrush key.
                textBox.Resources["BorderFocusBrush"] = Brushes.Red;
                textBox.Text = "value";

                InvokeInstance(textBox, "TextBoxEX_GotFocus", textBox, new RoutedEventArgs());

                Assert.AreEqual(Brushes.Red, GetProperty(GetPrivate<object>(textBox, "image"), "DefaultColor"));
                Assert.AreEqual(Visibility.Visible, GetPrivate<Button>(textBox, "deleteButton").Visibility);

                // Clearing the text before LostFocus lets the test check the empty-box state:
                // delete button hidden, placeholder text and magnifying glass shown.
                textBox.Text = string.Empty;
                InvokeInstance(textBox, "TextBoxEX_LostFocus", textBox, new RoutedEventArgs());

                Assert.AreEqual(Visibility.Collapsed, GetPrivate<Button>(textBox, "deleteButton").Visibility);
                Assert.AreEqual(Visibility.Visible, GetPrivate<TextBlock>(textBox, "searchTextBlock").Visibility);
                Assert.AreEqual(Visibility.Visible, GetPrivate<Image>(textBox, "magnifyingGlass").Visibility);
            });
        }

        [TestMethod]
        public void TextBoxEX_OnApplyTemplate_WiresNamedPartsAndInitialVisibility()
        {
            RunOnSta(() =>
            {
                // Here the text is set before the template exists. The assertions then check that
                // OnApplyTemplate itself gives the parts their state for non-empty text.
                var textBox = new TextBoxEX { Text = "value" };
                textBox.Template = CreateSearchTextBoxTemplate(typeof(TextBoxEX), includeBorder: false);

                textBox.ApplyTemplate();

                Assert.IsNotNull(GetPrivate<Button>(textBox, "deleteButton"));
                Assert.IsNotNull(GetPrivate<Image>(textBox, "imageDeleteButton"));
                Assert.AreEqual(Visibility.Collapsed, GetPrivate<TextBlock>(textBox, "searchTextBlock").Visibility);
                Assert.AreEqual(Visibility.Collapsed, GetPrivate<Image>(textBox, "magnifyingGlass").Visibility);
            });
        }

        [TestMethod]
        public void TextBoxControl_ElaborateUI_TogglesDeleteButtonVisibility()
        {
            RunOnSta(() =>
            {
                var control = CreateTextBoxControl();
                control.Text = string.Empty;

                InvokeInstance(control, "ElaborateUI");
                Assert.AreEqual(Visibility.Collapsed, GetPrivate<Button>(control, "deleteButton").Visibility);

                control.Text = "value";
                InvokeInstance(control, "ElaborateUI");
                Assert.AreEqual(Visibility.Visible, GetPrivate<Button>(control, "deleteButton").Visibility);

                // A disabled control is expected to hide the delete button even when it has text.
                control.IsEnabled = false;
                InvokeInstance(control, "ElaborateUI");
                Assert.AreEqual(Visibility.Collapsed, GetPrivate<Button>(control, "deleteButton").Visibility);
            });
        }

        [TestMethod]
        public void TextBoxControl_MouseAndFocusHandlers_UpdateColorsAndVisibility()
        {
            RunOnSta(() =>
            {
                var control = CreateTextBoxControl();
                control.Resources["BorderFocusBrush"] = Brushes.Red;

                // The mouse handlers get null event args. This passes only while they never read
                // their args parameter.
                InvokeInstance(control, "SearchBoxMouseEnter", control, null);
                // The hover state expects Gray on both the image and the border, and leaving
                // expects LightGray on both.
                Assert.AreEqual(Brushes.Gray, GetProperty(GetPrivate<object>(control, "image"), "DefaultColor"));
                Assert.AreEqual(Brushes.Gray, GetPrivate<Border>(control, "border").BorderBrush);

                InvokeInstance(control, "SearchBoxMouseLeave", control, null);
                Assert.AreEqual(Brushes.LightGray, GetProperty(GetPrivate<object>(control, "image"), "DefaultColor"));
                Assert.AreEqual(Brushes.LightGray, GetPrivate<Border>(control, "border").BorderBrush);

                control.Text = "value";
                InvokeInstance(control, "TextBoxEX_GotFocus", control, new RoutedEventArgs());

                Assert.AreEqual(Brushes.Red, GetProperty(GetPrivate<object>(control, "image"), "DefaultColor"));
                Assert.AreEqual(Visibility.Visible, GetPrivate<Button>(control, "deleteButton").Visibility);
            });
        }

        [TestMethod]
        public void TextBoxControl_DeleteAndCursorHandlers_AreSafe()
        {
            RunOnSta(() =>
            {
                var control = CreateTextBoxControl();
                control.Text = "value";
                GetPrivate<TextBlock>(control, "searchTextBlock").Visibility = Visibility.Collapsed;

                // Mouse.OverrideCursor is process-wide WPF state. Enter sets the hand cursor and
                // leave must reset it to null, so the two calls are checked as a pair.
                InvokeInstance(control, "DeleteButton_MouseEnter", new Button(), null);
                Assert.AreEqual(Cursors.Hand, Mouse.OverrideCursor);

                InvokeInstance(control, "DeleteButton_MouseLeave", new Button(), null);
                Assert.IsNull(Mouse.OverrideCursor);

                InvokeInstance(control, "DeleteButton_Click", new Button(), new RoutedEventArgs());
                Assert.AreEqual(string.Empty, control.Text);
                Assert.AreEqual(Visibility.Visible, GetPrivate<TextBlock>(control, "searchTextBlock").Visibility);
            });
        }

        [TestMethod]
        public void TextBoxControl_OnApplyTemplate_WiresNamedPartsAndDefaultColors()
        {
            RunOnSta(() =>
            {
                var control = new TextBoxControl();
                // With includeBorder true the template has a Border named "Bd", and the test
                // expects the private border field to be filled from it.
                control.Template = CreateSearchTextBoxTemplate(typeof(TextBoxControl), includeBorder: true);

                control.ApplyTemplate();

                Assert.IsNotNull(GetPrivate<Button>(control, "deleteButton"));
                Assert.IsNotNull(GetPrivate<Image>(control, "imageDeleteButton"));
                Assert.AreEqual(Brushes.LightGray, GetProperty(GetPrivate<object>(control, "image"), "DefaultColor"));
                Assert.AreEqual(Brushes.LightGray, GetPrivate<Border>(control, "border").BorderBrush);
            });
        }

        /// <summary>
        /// Returns a TextBoxEX whose private part fields already hold new elements. No magnifying
        /// glass is set on the TextBoxControl variant below, but it gets a border.
        /// </summary>
        private static TextBoxEX CreateTextBoxEX()
        {
            var control = new TextBoxEX();
            SetPrivate(control, "deleteButton", new Button());
            SetPrivate(control, "imageDeleteButton", new Image());
            SetPrivate(control, "magnifyingGlass", new Image());
            SetPrivate(control, "searchTextBlock", new TextBlock());
            SetPrivate(control, "image", CreateVectorImage());
            return control;
        }

        private static TextBoxControl CreateTextBoxControl()
        {
            var control = new TextBoxControl();
            SetPrivate(control, "deleteButton", new Button());
            SetPrivate(control, "imageDeleteButton", new Image());
            SetPrivate(control, "searchTextBlock", new TextBlock());
            SetPrivate(control, "image", CreateVectorImage());
            SetPrivate(control, "border", new Border());
            return control;
        }

        /// <summary>
        /// The VectorImage type is resolved by name from the controls' assembly. Without
        /// throwOnError a missing type gives null, and Activator.CreateInstance then throws
        /// ArgumentNullException.
        /// </summary>
        private static object CreateVectorImage()
        {
            var imageType = typeof(TextBoxEX).Assembly.GetType("TelroVo.Kleos.Outlook.View.UserControls.VectorImage");
            return Activator.CreateInstance(imageType);
        }

        /// <summary>
        /// Builds a minimal template with FrameworkElementFactory. The part names must match what
        /// OnApplyTemplate looks up. PART_ContentHost is the ScrollViewer where a WPF TextBox shows
        /// its text.
        /// </summary>
        private static ControlTemplate CreateSearchTextBoxTemplate(Type ownerType, bool includeBorder)
        {
            var root = new FrameworkElementFactory(typeof(Grid));

            var scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer));
            scrollViewer.Name = "PART_ContentHost";
            root.AppendChild(scrollViewer);

            var deleteButton = new FrameworkElementFactory(typeof(Button));
            deleteButton.Name = "deleteButton";
            root.AppendChild(deleteButton);

            // Unlike CreateVectorImage, this lookup passes throwOnError true, so a missing type
            // fails here with a clear TypeLoadException.
            var vectorType = typeof(TextBoxEX).Assembly.GetType("TelroVo.Kleos.Outlook.View.UserControls.VectorImage", true);
            var vectorImage = new FrameworkElementFactory(vectorType);
            vectorImage.Name = "imageDeleteButton";
            root.AppendChild(vectorImage);

            var magnifyingGlass = new FrameworkElementFactory(typeof(Image));
            magnifyingGlass.Name = "magnifyingGlass";
            root.AppendChild(magnifyingGlass);

            var searchTextBlock = new FrameworkElementFactory(typeof(TextBlock));
            searchTextBlock.Name = "searchTextBlock";
            root.AppendChild(searchTextBlock);

            if (includeBorder)
            {
                var border = new FrameworkElementFactory(typeof(Border));
                border.Name = "Bd";
                root.AppendChild(border);
            }

            // TargetType is set to the control's type, because WPF refuses a ControlTemplate whose
            // TargetType does not match the templated control.
            return new ControlTemplate(ownerType) { VisualTree = root };
        }

        /// <summary>
        /// Reads a public instance property by name. A missing name makes GetProperty return null,
        /// and the call then fails with NullReferenceException.
        /// </summary>
        private static object GetProperty(object instance, string propertyName)
        {
            return instance.GetType().GetProperty(propertyName).GetValue(instance, null);
        }

        /// <summary>
        /// GetField with these flags searches only fields declared on the runtime type, not private
        /// fields of base classes. So every field name used must be declared on TextBoxEX or
        /// TextBoxControl itself.
        /// </summary>
        private static void SetPrivate(object instance, string fieldName, object value)
        {
            instance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(instance, value);
        }

        /// <summary>
        /// The cast is unchecked until run time. A field whose value is not a T throws
        /// InvalidCastException, and an unset reference field gives null.
        /// </summary>
        private static T GetPrivate<T>(object instance, string fieldName)
        {
            return (T)instance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(instance);
        }

        /// <summary>
        /// GetMethod by name alone throws AmbiguousMatchException if the handler is overloaded. Any
        /// exception thrown inside the handler comes back wrapped in TargetInvocationException.
        /// </summary>
        private static object InvokeInstance(object instance, string methodName, params object[] args)
        {
            return instance.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(instance, args);
        }
    }
}

/*
 * Tests a WPF time and duration editor control through its public dependency properties and, by
 * reflection, through its private fields, handlers and helpers. Each test that touches the control
 * runs its body on a fresh STA thread through RunOnSta, because WPF objects need a single-threaded
 * apartment. CreateEditor builds an editor with no template: it puts a bare ComboBox into the
 * private cmbTimeEditor field, seeds the private items-source property with an empty collection of
 * the item type, and runs InitFormatAndCultureValues. Tests then fill the list with ReloadCombo
 * and read it back through Items. Private handlers are driven with hand-built event args, and
 * expected text is built from the thread culture's separators.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.View.Controls;

namespace AddIn_Test_Project.Tests.View
{
    /// <summary>
    /// The category tag lets runners include or skip this whole class as one group, since every
    /// control test here needs WPF.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class TimeEditorTests
    {
        /// <summary>
        /// Runs the action on a new STA thread and waits for it. An exception thrown on that
        /// thread, including a failed assertion, is caught there and thrown again on the calling
        /// thread, so MSTest reports it as this test's result.
        /// </summary>
        private static void RunOnSta(Action action)
        {
            // Written by the worker thread and read only after Join returns, which makes the
            // worker's write visible to the caller.
            Exception captured = null;
            var thread = new Thread(() =>
            {
                // The finally block disposes the key-event HwndSource made by CreateKeyArgs. The
                // field is thread-static, so only this thread can reach its copy, and this is the
                // last point at which it can be released.
                try { action(); }
                catch (Exception ex) { captured = ex; }
                finally { _keySource?.Dispose(); _keySource = null; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread that is still stuck after the timeout will not keep the test
            // process from exiting.
            thread.IsBackground = true;
            thread.Start();
            // After 15 seconds Assert.Fail throws, so a hung action fails the test instead of
            // blocking the run, and captured is never checked.
            if (!thread.Join(TimeSpan.FromSeconds(15)))
                Assert.Fail("STA test thread timed out.");
            // Rethrowing here makes a failed Assert inside the action show up as an ordinary test
            // failure.
            if (captured != null) throw captured;
        }

        [TestMethod]
        public void Enums_HaveExpectedValues()
        {
            // Pins the underlying integers, so reordering or renumbering the enum members fails
            // this test.
            Assert.AreEqual(0, (int)TimeControlTypeEnum.Combo);
            Assert.AreEqual(1, (int)TimeControlTypeEnum.Slider);
            Assert.AreEqual(0, (int)TimeTypeEnum.Time);
            Assert.AreEqual(1, (int)TimeTypeEnum.Duration);
            Assert.AreEqual(2, (int)TimeTypeEnum.Decimal);
        }

        [TestMethod]
        public void FromMinutesToDecimalString_UsesTwoDecimals()
        {
            // The expected text is built with the same "0.00" format, so it follows the culture:
            // 90 minutes is 1.5 hours, which gives "1.50", or "1,50" where the decimal separator
            // is a comma.
            var expected = TimeSpan.FromMinutes(90).TotalHours.ToString("0.00");
            Assert.AreEqual(expected, TimeEditor.FromMinutesToDecimalString(90));
        }

        [TestMethod]
        public void DependencyProperties_HaveExpectedDefaultsAndMetadata()
        {
            // DefaultValue is a boxed object, so the expected values are boxed as well and
            // compared with Equals. A boxed int 0 would not equal the boxed double 0.0 stored as
            // the default.
            Assert.AreEqual((object)TimeControlTypeEnum.Combo, TimeEditor.ControlTypeProperty.GetMetadata(typeof(TimeEditor)).DefaultValue);
            Assert.AreEqual((object)0.0, TimeEditor.TotalMinutesProperty.GetMetadata(typeof(TimeEditor)).DefaultValue);
            // The cast exposes BindsTwoWayByDefault, which exists only on
            // FrameworkPropertyMetadata. The cast throws if a property was registered with plain
            // PropertyMetadata.
            Assert.IsTrue(((FrameworkPropertyMetadata)TimeEditor.ValueProperty.GetMetadata(typeof(TimeEditor))).BindsTwoWayByDefault);
            Assert.IsTrue(((FrameworkPropertyMetadata)TimeEditor.TotalMinutesProperty.GetMetadata(typeof(TimeEditor))).BindsTwoWayByDefault);
        }

        [TestMethod]
        public void BasicProperties_RoundTripThroughDependencyProperties()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();

                // MinValue takes a TimeSpan while MaxValue takes a decimal, so the two limits are
                // set with different types.
                editor.ControlType = TimeControlTypeEnum.Slider;
                editor.TimeSliceSeparator = 2;
                editor.FirstTimeSlice = 15;
                editor.SecondTimeSlice = 45;
                editor.MinValue = TimeSpan.FromMinutes(30);
                editor.MaxValue = 8m;
                editor.StartWorkTime = TimeSpan.FromHours(9);
                editor.EndWorkTime = TimeSpan.FromHours(18);

                Assert.AreEqual(TimeControlTypeEnum.Slider, editor.ControlType);
                // TimeType is not assigned above, so this checks that it reads Time after the
                // other setters have run.
                Assert.AreEqual(TimeTypeEnum.Time, editor.TimeType);
                Assert.AreEqual(2, editor.TimeSliceSeparator);
                Assert.AreEqual(15, editor.FirstTimeSlice);
                Assert.AreEqual(45, editor.SecondTimeSlice);
                Assert.AreEqual(TimeSpan.FromMinutes(30), editor.MinValue);
                Assert.AreEqual(8m, editor.MaxValue);
                Assert.AreEqual(TimeSpan.FromHours(9), editor.StartWorkTime);
                Assert.AreEqual(TimeSpan.FromHours(18), editor.EndWorkTime);
            });
        }

        [TestMethod]
        public void ValueAndTotalMinutes_StayInSync()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.ControlType = TimeControlTypeEnum.Slider;
                editor.SecondTimeSlice = 30;
                // A separator value of 0 together with a 30-minute second slice gives a plain list
                // in 30-minute steps, loaded before Value is set.
                editor.TimeSliceSeparator = 0;
                editor.ReloadCombo();

                // Setting Value must carry through to TotalMinutes and to the combo text.
                editor.Value = TimeSpan.FromMinutes(90);

                Assert.AreEqual(90.0, editor.TotalMinutes);
                Assert.AreEqual(TimeSpan.FromMinutes(90), editor.Value);
                // 90 minutes is shown as two-digit hours and minutes joined by the culture's time
                // separator, for example "01:30".
                Assert.AreEqual("01" + TimeSeparator + "30", Combo(editor).Text);

                // This checks the opposite direction: TotalMinutes 45 has to produce Value 00:45.
                editor.TotalMinutes = 45;

                Assert.AreEqual(TimeSpan.FromMinutes(45), editor.Value);
            });
        }

        [TestMethod]
        public void ReloadCombo_WithTwentyFourHourDuration_CreatesExpectedItems()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.ControlType = TimeControlTypeEnum.Slider;
                // Separator 1 with a 15-minute first slice and a 60-minute second slice.
                editor.TimeSliceSeparator = 1;
                editor.FirstTimeSlice = 15;
                editor.SecondTimeSlice = 60;

                editor.ReloadCombo();
                var items = Items(editor);

                Assert.IsTrue(items.Count > 5);
                // Each item exposes its text as DisplayMemberPath and its minutes as
                // SelectedValuePath, both read by reflection.
                Assert.AreEqual("00" + TimeSeparator + "00", GetItemProperty(items[0], "DisplayMemberPath"));
                Assert.AreEqual(0, GetItemProperty(items[0], "SelectedValuePath"));
                // The item at index 4 carries -1, the same value the separator item built in the
                // rounding test uses.
                Assert.AreEqual(-1, GetItemProperty(items[4], "SelectedValuePath"));
            });
        }

        [TestMethod]
        public void ReloadCombo_WithDecimalHours_UsesDecimalDisplay()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.TimeType = TimeTypeEnum.Decimal;
                editor.TimeSliceSeparator = 0;
                // In decimal mode with 30-minute steps, item 0 stands for 0 minutes and item 1 for
                // 30 minutes.
                editor.SecondTimeSlice = 30;

                editor.ReloadCombo();
                var items = Items(editor);

                Assert.AreEqual(TimeEditor.FromMinutesToDecimalString(0), GetItemProperty(items[0], "DisplayMemberPath"));
                // Each display string must equal FromMinutesToDecimalString for its minutes, for
                // example "0.50" for 30.
                Assert.AreEqual(TimeEditor.FromMinutesToDecimalString(30), GetItemProperty(items[1], "DisplayMemberPath"));
            });
        }

        [TestMethod]
        public void ValidateText_DecimalHours_NormalizesTextAndUpdatesMinutes()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.TimeType = TimeTypeEnum.Decimal;
                editor.MaxValue = 24m;
                // 1.25 decimal hours is 1 hour plus 15 minutes, which is the 75 minutes asserted
                // below.
                Combo(editor).Text = "1" + NumericSeparator + "25";

                InvokePrivate(editor, "ValidateText", true);

                Assert.AreEqual(75.0, editor.TotalMinutes);
                // Text that is already well formed is left as typed.
                Assert.AreEqual("1" + NumericSeparator + "25", Combo(editor).Text);
            });
        }

        [TestMethod]
        public void ValidateText_DurationFormatsPlainNumbers()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.ControlType = TimeControlTypeEnum.Slider;
                // "130" is read as hours 1 and minutes 30, giving 90 minutes rather than 130.
                Combo(editor).Text = "130";

                InvokePrivate(editor, "ValidateText", true);

                Assert.AreEqual("01" + TimeSeparator + "30", Combo(editor).Text);
                Assert.AreEqual(90.0, editor.TotalMinutes);
            });
        }

        [TestMethod]
        public void ValidateText_EmptyDurationResetsToZero()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.ControlType = TimeControlTypeEnum.Slider;
                // Empty input falls back to a zero duration, shown as "00:00" with the culture
                // separator.
                Combo(editor).Text = string.Empty;

                InvokePrivate(editor, "ValidateText", true);

                Assert.AreEqual("00" + TimeSeparator + "00", Combo(editor).Text);
                Assert.AreEqual(0.0, editor.TotalMinutes);
            });
        }

        [TestMethod]
        public void PrivateGetIntFromString_ReturnsZeroForInvalidInput()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                // The boxed int returned by InvokePrivate equals the int literal through Equals;
                // text that does not parse yields 0 instead of an exception.
                Assert.AreEqual(42, InvokePrivate(editor, "GetIntFromString", "42"));
                Assert.AreEqual(0, InvokePrivate(editor, "GetIntFromString", "not-number"));
            });
        }

        [TestMethod]
        public void ValueChanged_FiresWhenUpdateValueRuns()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.ControlType = TimeControlTypeEnum.Slider;
                editor.TotalMinutes = 30;

                var fired = false;
                // The handler is attached after TotalMinutes is set, so only the UpdateValue call
                // below can set fired.
                editor.ValueChanged += (sender, args) => fired = true;

                editor.UpdateValue();

                Assert.IsTrue(fired);
            });
        }

        [TestMethod]
        public void PreviewTextInput_FiltersInvalidCharactersByTimeType()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                var combo = Combo(editor);

                editor.TimeType = TimeTypeEnum.Decimal;
                // The handler rejects a character by setting Handled to true; "x" is rejected in
                // both modes, decimal mode accepts the number separator and time mode accepts the
                // time separator.
                var invalidDecimal = CreateTextInputArgs(combo, "x");
                InvokePrivate(editor, "cmbTimeEditor_PreviewTextInput", combo, invalidDecimal);
                Assert.IsTrue(invalidDecimal.Handled);

                var validDecimal = CreateTextInputArgs(combo, NumericSeparator);
                InvokePrivate(editor, "cmbTimeEditor_PreviewTextInput", combo, validDecimal);
                Assert.IsFalse(validDecimal.Handled);

                editor.TimeType = TimeTypeEnum.Time;
                var invalidTime = CreateTextInputArgs(combo, "x");
                InvokePrivate(editor, "cmbTimeEditor_PreviewTextInput", combo, invalidTime);
                Assert.IsTrue(invalidTime.Handled);

                var validTime = CreateTextInputArgs(combo, TimeSeparator);
                InvokePrivate(editor, "cmbTimeEditor_PreviewTextInput", combo, validTime);
                Assert.IsFalse(validTime.Handled);
            });
        }

        [TestMethod]
        public void PreviewKeyDown_WrapsSelectionAndValidatesManualText()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.ControlType = TimeControlTypeEnum.Slider;
                editor.TimeSliceSeparator = 0;
                editor.SecondTimeSlice = 30;
                editor.ReloadCombo();
                // The combo built by CreateEditor is not bound to the editor's list, so the items
                // are assigned by hand; without this, combo.Items would stay empty and the wrap
                // checks would have nothing to move through.
                Combo(editor).ItemsSource = Items(editor);
                var combo = Combo(editor);

                combo.SelectedIndex = 0;
                // Up on the first item wraps to the last one.
                InvokePrivate(editor, "cmbTimeEditor_PreviewKeyDown", combo, CreateKeyArgs(combo, Key.Up));
                Assert.AreEqual(combo.Items.Count - 1, combo.SelectedIndex);

                combo.SelectedIndex = combo.Items.Count - 1;
                // Down on the last item wraps to the first one.
                InvokePrivate(editor, "cmbTimeEditor_PreviewKeyDown", combo, CreateKeyArgs(combo, Key.Down));
                Assert.AreEqual(0, combo.SelectedIndex);

                combo.SelectedIndex = -1;
                // With nothing selected, typed text "945" and Up, the test expects the text to
                // become "09:00".
                combo.Text = "945";
                InvokePrivate(editor, "cmbTimeEditor_PreviewKeyDown", combo, CreateKeyArgs(combo, Key.Up));
                Assert.AreEqual("09" + TimeSeparator + "00", combo.Text);

                combo.Text = "130";
                // Tab validates typed text in the same way as ValidateText, turning "130" into
                // "01:30".
                InvokePrivate(editor, "cmbTimeEditor_PreviewKeyDown", combo, CreateKeyArgs(combo, Key.Tab));
                Assert.AreEqual("01" + TimeSeparator + "30", combo.Text);
            });
        }

        [TestMethod]
        public void SelectionChanged_UpdatesMinutesForDecimalAndDurationItems()
        {
            RunOnSta(() =>
            {
                var decimalEditor = CreateEditor();
                decimalEditor.TimeType = TimeTypeEnum.Decimal;
                decimalEditor.SecondTimeSlice = 30;
                decimalEditor.ReloadCombo();
                Combo(decimalEditor).ItemsSource = Items(decimalEditor);
                var decimalItems = Items(decimalEditor);
                // The second decimal item is fed in as the newly added selection, and TotalMinutes
                // must become that item's minutes.
                var decimalItem = decimalItems[1];

                InvokePrivate(decimalEditor, "cmbTimeEditor_SelectionChanged", Combo(decimalEditor), CreateSelectionChangedArgs(new object[0], new[] { decimalItem }));
                Assert.AreEqual(Convert.ToDouble(GetItemProperty(decimalItem, "SelectedValuePath")), decimalEditor.TotalMinutes);

                var durationEditor = CreateEditor();
                durationEditor.ControlType = TimeControlTypeEnum.Slider;
                durationEditor.TimeSliceSeparator = 0;
                durationEditor.SecondTimeSlice = 30;
                durationEditor.ReloadCombo();
                Combo(durationEditor).ItemsSource = Items(durationEditor);
                // This text matches no item, so the expected minutes can only come from the added
                // item.
                Combo(durationEditor).Text = "not-in-list";
                var durationItems = Items(durationEditor);
                var durationItem = durationItems[3];

                InvokePrivate(durationEditor, "cmbTimeEditor_SelectionChanged", Combo(durationEditor), CreateSelectionChangedArgs(new object[0], new[] { durationItem }));
                Assert.AreEqual(Convert.ToDouble(GetItemProperty(durationItem, "SelectedValuePath")), durationEditor.TotalMinutes);
            });
        }

        [TestMethod]
        public void ValidateText_TimeModeHandlesInvalidAndCompactInput()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.ControlType = TimeControlTypeEnum.Combo;
                editor.TimeType = TimeTypeEnum.Time;
                // Combo control in time mode, loaded before the invalid and compact inputs below.
                editor.ReloadCombo();
                Combo(editor).ItemsSource = Items(editor);

                Combo(editor).Text = "bad";
                // With false, invalid text is replaced by the first item's display text.
                InvokePrivate(editor, "ValidateText", false);
                Assert.AreEqual(GetItemProperty(Items(editor)[0], "DisplayMemberPath"), Combo(editor).Text);

                Combo(editor).Text = "bad";
                // With true, the same invalid text leaves nothing selected.
                InvokePrivate(editor, "ValidateText", true);
                Assert.AreEqual(-1, Combo(editor).SelectedIndex);

                // "930" is read as 9 hours and 30 minutes: 9 × 60 + 30 = 570.
                Combo(editor).Text = "930";
                InvokePrivate(editor, "ValidateText", true);
                Assert.AreEqual("09" + TimeSeparator + "30", Combo(editor).Text);
                Assert.AreEqual(570.0, editor.TotalMinutes);
            });
        }

        [TestMethod]
        public void UpdateValue_DecimalHoursClampsTextToMaxValue()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.TimeType = TimeTypeEnum.Decimal;
                // A 1-hour cap against 180 minutes (3 hours) forces the clamp.
                editor.MaxValue = decimal.One;
                editor.TotalMinutes = 180;

                editor.UpdateValue();

                // The clamped text is "1", with no decimal places, not "1.00".
                Assert.AreEqual("1", Combo(editor).Text);
            });
        }

        [TestMethod]
        public void TemplateLifecycle_LoadedDropDownAndScrollBranches_ExerciseTemplateWiring()
        {
            RunOnSta(() =>
            {
                // Unlike CreateEditor, this uses a real template, whose ComboBox carries the same
                // name as the private field. The test relies on ApplyTemplate filling
                // cmbTimeEditor; if it does not, Combo returns null and setting its template
                // throws.
                var editor = new TimeEditor
                {
                    Template = CreateTimeEditorTemplate(),
                    TimeSliceSeparator = 0,
                    SecondTimeSlice = 30,
                    MaxValue = 24m
                };
                editor.ApplyTemplate();
                var combo = Combo(editor);
                // The minimal combo template supplies the PART_EditableTextBox and DropDownBorder
                // parts that the Loaded handlers look up.
                combo.Template = CreateComboBoxTemplate();
                combo.ApplyTemplate();
                // Decimal mode is set after the templates are applied and before the Loaded
                // handlers run, so those handlers see decimal mode.
                editor.TimeType = TimeTypeEnum.Decimal;

                InvokePrivate(editor, "TimeEditor_Loaded", editor, new RoutedEventArgs());
                InvokePrivate(editor, "CmbTimeEditor_Loaded", combo, new RoutedEventArgs());
                var textBox = (TextBox)combo.Template.FindName("PART_EditableTextBox", combo);
                // In decimal mode the editable text box is limited to 6 characters.
                Assert.AreEqual(6, textBox.MaxLength);

                combo.Text = "1" + NumericSeparator + "50";
                editor.TotalMinutes = 90;
                // Opening the drop-down with text and minutes already set must leave the item list
                // non-empty.
                InvokePrivate(editor, "cmbTimeEditor_DropDownOpened", combo, EventArgs.Empty);
                Assert.IsTrue(Items(editor).Count > 0);

                Assert.IsNotNull(combo.Template.FindName("DropDownBorder", combo));
            });
        }

        [TestMethod]
        public void SelectionChanged_WithFirstAndSeparatorItems_ExercisesRoundingBranches()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.ControlType = TimeControlTypeEnum.Combo;
                editor.TimeSliceSeparator = 0;
                editor.SecondTimeSlice = 30;
                editor.ReloadCombo();
                Combo(editor).ItemsSource = Items(editor);
                // This part has no assertion; it only runs the selection branch where the typed
                // text "00:45" differs from the picked first item.
                Combo(editor).Text = "00" + TimeSeparator + "45";
                InvokePrivate(editor, "cmbTimeEditor_SelectionChanged", Combo(editor), CreateSelectionChangedArgs(new object[0], new[] { Items(editor)[0] }));

                var durationEditor = CreateEditor();
                durationEditor.ControlType = TimeControlTypeEnum.Slider;
                durationEditor.TimeSliceSeparator = 1;
                durationEditor.FirstTimeSlice = 15;
                durationEditor.SecondTimeSlice = 30;
                durationEditor.ReloadCombo();
                Combo(durationEditor).ItemsSource = Items(durationEditor);
                Combo(durationEditor).Text = "not-in-list";
                // Picking the zero-valued first item sets 0 minutes even though the text matches
                // no item.
                InvokePrivate(durationEditor, "cmbTimeEditor_SelectionChanged", Combo(durationEditor), CreateSelectionChangedArgs(new object[0], new[] { Items(durationEditor)[0] }));
                Assert.AreEqual(0, durationEditor.TotalMinutes);

                var separatorItem = CreateComboItem("separator", -1);
                var timeItem = CreateComboItem("01" + TimeSeparator + "00", 0);
                // Both removed items below carry the value 0, yet picking the -1 separator gives
                // 45 minutes after "01:00" and 60 minutes after "00:45". The result therefore
                // depends on the removed item's text, not on its value.
                InvokePrivate(durationEditor, "cmbTimeEditor_SelectionChanged", Combo(durationEditor), CreateSelectionChangedArgs(new[] { timeItem }, new[] { separatorItem }));
                Assert.AreEqual(45.0, durationEditor.TotalMinutes);

                var earlierTimeItem = CreateComboItem("00" + TimeSeparator + "45", 0);
                InvokePrivate(durationEditor, "cmbTimeEditor_SelectionChanged", Combo(durationEditor), CreateSelectionChangedArgs(new[] { earlierTimeItem }, new[] { separatorItem }));
                Assert.AreEqual(60.0, durationEditor.TotalMinutes);
            });
        }

        [TestMethod]
        public void ValidateText_DurationOverflow_RecoversThroughArgumentOutOfRange()
        {
            RunOnSta(() =>
            {
                var editor = CreateEditor();
                editor.ControlType = TimeControlTypeEnum.Slider;
                // This number is far beyond any valid duration; the editor is expected to fall
                // back to 0 minutes and "00:00" instead of throwing.
                Combo(editor).Text = "30000000000";

                InvokePrivate(editor, "ValidateText", true);

                Assert.AreEqual(0, editor.TotalMinutes);
                Assert.AreEqual("00" + TimeSeparator + "00", Combo(editor).Text);
            });
        }

        /// <summary>
        /// Builds a working editor without a visual tree: an injected combo, an empty typed item
        /// collection and initialised format values. Tests that need items call ReloadCombo
        /// afterwards.
        /// </summary>
        private static TimeEditor CreateEditor()
        {
            var editor = new TimeEditor();
            SetPrivate(editor, "cmbTimeEditor", new ComboBox());
            SetItemsSource(editor);
            InvokePrivate(editor, "InitFormatAndCultureValues");
            return editor;
        }

        private static ComboBox Combo(TimeEditor editor)
        {
            // GetField returns null if the field is renamed, so this then throws
            // NullReferenceException instead of returning null.
            return (ComboBox)typeof(TimeEditor).GetField("cmbTimeEditor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor);
        }

        private static IList Items(TimeEditor editor)
        {
            // The items-source property is held in a private static field, hence the Static and
            // NonPublic flags and GetValue(null).
            var field = typeof(TimeEditor).GetField("ItemsSourceProperty", BindingFlags.Static | BindingFlags.NonPublic);
            var property = (DependencyProperty)field.GetValue(null);
            return (IList)editor.GetValue(property);
        }

        private static void SetItemsSource(TimeEditor editor)
        {
            // The item type is found by its full name. A null result here makes MakeGenericType
            // throw, which shows at once that the lookup failed.
            var itemType = typeof(TimeEditor).Assembly.GetType("TelroVo.Kleos.Outlook.View.Controls.ComboBoxItemMinutes");
            var collectionType = typeof(ObservableCollection<>).MakeGenericType(itemType);
            // The element type is known only at run time, so the ObservableCollection is created
            // through Activator.
            var collection = Activator.CreateInstance(collectionType);
            var field = typeof(TimeEditor).GetField("ItemsSourceProperty", BindingFlags.Static | BindingFlags.NonPublic);
            editor.SetValue((DependencyProperty)field.GetValue(null), collection);
        }

        private static object GetItemProperty(object item, string propertyName)
        {
            // The property is looked up on the item's run-time type, which is why the generic
            // object items from Items can be read.
            return item.GetType().GetProperty(propertyName).GetValue(item, null);
        }

        private static void SetPrivate(object instance, string fieldName, object value)
        {
            // The field is always looked up on TimeEditor, whatever the instance's own type.
            typeof(TimeEditor).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(instance, value);
        }

        private static object InvokePrivate(object instance, string methodName, params object[] args)
        {
            // GetMethod looks up by name only, so an overloaded private method would throw
            // AmbiguousMatchException. Exceptions thrown inside the target arrive wrapped in
            // TargetInvocationException, and void methods return null.
            return typeof(TimeEditor).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(instance, args);
        }

        private static ControlTemplate CreateTimeEditorTemplate()
        {
            // The template's only element is a ComboBox whose name is cmbTimeEditor.
            var template = new ControlTemplate(typeof(TimeEditor));
            var root = new FrameworkElementFactory(typeof(ComboBox));
            root.Name = "cmbTimeEditor";
            template.VisualTree = root;
            return template;
        }

        private static ControlTemplate CreateComboBoxTemplate()
        {
            // A StackPanel that holds the editable TextBox and a Border with a ScrollViewer
            // inside, using the part names the editor's handlers look for.
            var template = new ControlTemplate(typeof(ComboBox));
            var stack = new FrameworkElementFactory(typeof(StackPanel));
            var editor = new FrameworkElementFactory(typeof(TextBox));
            var border = new FrameworkElementFactory(typeof(Border));
            var scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer));

            editor.Name = "PART_EditableTextBox";
            border.Name = "DropDownBorder";
            border.AppendChild(scrollViewer);
            stack.AppendChild(editor);
            stack.AppendChild(border);
            template.VisualTree = stack;
            return template;
        }

        /// <summary>
        /// Builds a standalone item, not taken from any list, so the selection tests can add or
        /// remove items with any text and minutes.
        /// </summary>
        private static object CreateComboItem(string display, int selectedValue)
        {
            var itemType = typeof(TimeEditor).Assembly.GetType("TelroVo.Kleos.Outlook.View.Controls.ComboBoxItemMinutes");
            var item = Activator.CreateInstance(itemType);
            itemType.GetProperty("DisplayMemberPath").SetValue(item, display, null);
            itemType.GetProperty("SelectedValuePath").SetValue(item, selectedValue, null);
            return item;
        }

        private static TextCompositionEventArgs CreateTextInputArgs(IInputElement source, string text)
        {
            // The composition carries the typed text. The routed event is set to PreviewTextInput
            // to match the handler it is passed to.
            var composition = new TextComposition(InputManager.Current, source, text);
            return new TextCompositionEventArgs(Keyboard.PrimaryDevice, composition)
            {
                RoutedEvent = TextCompositionManager.PreviewTextInputEvent
            };
        }

        /// <summary>
        /// An HwndSource belongs to the thread that created it, so each STA test thread gets its
        /// own copy, which RunOnSta releases.
        /// </summary>
        [ThreadStatic]
        private static HwndSource _keySource;

        private static KeyEventArgs CreateKeyArgs(Visual source, Key key)
        {
            // A key event needs a PresentationSource; a combo that is not in a window has none, so
            // a 1x1 HwndSource is made as a fallback, once for the test's STA thread, whose end in
            // RunOnSta disposes it.
            var presentationSource = PresentationSource.FromVisual(source) ?? (_keySource ?? (_keySource = new HwndSource(new HwndSourceParameters("TimeEditorTests", 1, 1))));
            // A timestamp of 0 is enough, since the handlers are called directly and not through
            // the input system.
            return new KeyEventArgs(Keyboard.PrimaryDevice, presentationSource, 0, key)
            {
                RoutedEvent = Keyboard.PreviewKeyDownEvent
            };
        }

        private static SelectionChangedEventArgs CreateSelectionChangedArgs(object[] removedItems, object[] addedItems)
        {
            // The removed and added arrays become the RemovedItems and AddedItems lists that the
            // selection handler reads.
            return new SelectionChangedEventArgs(
                Selector.SelectionChangedEvent,
                new ArrayList(removedItems),
                new ArrayList(addedItems));
        }

        /// <summary>
        /// Read on each access from the current thread's culture, so expected strings follow that
        /// culture, for example ":" and "." under en-US.
        /// </summary>
        private static string TimeSeparator => Thread.CurrentThread.CurrentCulture.DateTimeFormat.TimeSeparator;
        private static string NumericSeparator => Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
    }
}

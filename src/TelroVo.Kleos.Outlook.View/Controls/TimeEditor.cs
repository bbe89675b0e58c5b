/*
 * Lets the user type a time or pick it from a list in the template's editable combo box, with
 * optional up and down buttons that step through the list. ReloadCombo builds the list of
 * ComboBoxItemMinutes into a private collection bound to the combo box. It runs again on any list
 * setting change, on Loaded, on template application and whenever the drop-down opens. Typing,
 * selecting and stepping all end by setting TotalMinutes, and the two change callbacks keep Value
 * in step. UpdateValue writes the formatted text and raises ValueChanged. Text is parsed and
 * formatted with the current culture's time or decimal separator, chosen by TimeType.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// Edits a time as text ("hh:mm" in the culture's separator, or decimal hours) with a list of values
    /// to pick from: up to <see cref="TimeSliceSeparator"/> hours in steps of <see cref="FirstTimeSlice"/>
    /// minutes, then, after a separator entry, in steps of <see cref="SecondTimeSlice"/> minutes.
    /// <see cref="Value"/> and <see cref="TotalMinutes"/> are the same time, kept in step.
    /// </summary>
    [TemplatePart(Name = PART_COMBO, Type = typeof(ComboBox))]
    [TemplatePart(Name = PART_UP, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_DOWN, Type = typeof(ButtonBase))]
    public class TimeEditor : Control
    {
        public static readonly DependencyProperty ControlTypeProperty =
            DependencyProperty.Register("ControlType", typeof(TimeControlTypeEnum), typeof(TimeEditor),
                new PropertyMetadata(TimeControlTypeEnum.Combo));

        /// <summary>
        /// Changing this or any of the next five settings rebuilds the list through
        /// OnListSettingChanged.
        /// </summary>
        public static readonly DependencyProperty TimeTypeProperty =
            DependencyProperty.Register("TimeType", typeof(TimeTypeEnum), typeof(TimeEditor),
                new PropertyMetadata(TimeTypeEnum.Time, OnListSettingChanged));

        public static readonly DependencyProperty TimeSliceSeparatorProperty =
            DependencyProperty.Register("TimeSliceSeparator", typeof(int), typeof(TimeEditor),
                new PropertyMetadata(0, OnListSettingChanged));

        /// <summary>
        /// FirstTimeSlice and SecondTimeSlice are step sizes in minutes; a step of 0 or less leaves
        /// out its part of the list.
        /// </summary>
        public static readonly DependencyProperty FirstTimeSliceProperty =
            DependencyProperty.Register("FirstTimeSlice", typeof(int), typeof(TimeEditor),
                new PropertyMetadata(15, OnListSettingChanged));

        public static readonly DependencyProperty SecondTimeSliceProperty =
            DependencyProperty.Register("SecondTimeSlice", typeof(int), typeof(TimeEditor),
                new PropertyMetadata(30, OnListSettingChanged));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(TimeSpan), typeof(TimeEditor),
                new PropertyMetadata(TimeSpan.Zero, OnListSettingChanged));

        /// <summary>
        /// In decimal hours, unlike MinValue's TimeSpan; with the defaults (no separator, 30-minute
        /// steps) the entries stop short of 1440 minutes, so the last is 23:30.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(decimal), typeof(TimeEditor),
                new PropertyMetadata(24m, OnListSettingChanged));

        public static readonly DependencyProperty StartWorkTimeProperty =
            DependencyProperty.Register("StartWorkTime", typeof(TimeSpan), typeof(TimeEditor),
                new PropertyMetadata(TimeSpan.FromHours(9)));

        public static readonly DependencyProperty EndWorkTimeProperty =
            DependencyProperty.Register("EndWorkTime", typeof(TimeSpan), typeof(TimeEditor),
                new PropertyMetadata(TimeSpan.FromHours(18)));

        /// <summary>
        /// Value and TotalMinutes both bind two-way by default, and each change callback sets the
        /// other, so a binding on either one sees the time.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(TimeSpan), typeof(TimeEditor),
                new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty TotalMinutesProperty =
            DependencyProperty.Register("TotalMinutes", typeof(double), typeof(TimeEditor),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTotalMinutesChanged));

        /// <summary>
        /// The entries of the list, which the template's combo box shows.
        /// </summary>
        private static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<ComboBoxItemMinutes>), typeof(TimeEditor));

        private const string PART_COMBO = "cmbTimeEditor";
        private const string PART_UP = "PART_Up";
        private const string PART_DOWN = "PART_Down";
        private const string SeparatorText = "--------";

        private ComboBox cmbTimeEditor;
        private ButtonBase _upButton;
        private ButtonBase _downButton;
        /// <summary>
        /// Culture separators cached by InitFormatAndCultureValues and used to filter input, parse
        /// and format.
        /// </summary>
        private string _timeSeparator;
        private string _decimalSeparator;

        static TimeEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeEditor), new FrameworkPropertyMetadata(typeof(TimeEditor)));
        }

        public TimeEditor()
        {
            // Each instance gets its own collection; a reference-type default in the metadata
            // would be one object shared by every TimeEditor.
            SetValue(ItemsSourceProperty, new ObservableCollection<ComboBoxItemMinutes>());
            InitFormatAndCultureValues();
            // Once loaded, the culture is read again and the list rebuilt with the properties set
            // from markup.
            Loaded += TimeEditor_Loaded;
        }

        /// <summary>
        /// Raised when the user has set the time.
        /// </summary>
        public event EventHandler ValueChanged;

        public TimeControlTypeEnum ControlType
        {
            get { return (TimeControlTypeEnum)GetValue(ControlTypeProperty); }
            set { SetValue(ControlTypeProperty, value); }
        }

        public TimeTypeEnum TimeType
        {
            get { return (TimeTypeEnum)GetValue(TimeTypeProperty); }
            set { SetValue(TimeTypeProperty, value); }
        }

        /// <summary>
        /// The hour up to which the list goes in steps of <see cref="FirstTimeSlice"/>; 0 for none.
        /// </summary>
        public int TimeSliceSeparator
        {
            get { return (int)GetValue(TimeSliceSeparatorProperty); }
            set { SetValue(TimeSliceSeparatorProperty, value); }
        }

        public int FirstTimeSlice
        {
            get { return (int)GetValue(FirstTimeSliceProperty); }
            set { SetValue(FirstTimeSliceProperty, value); }
        }

        public int SecondTimeSlice
        {
            get { return (int)GetValue(SecondTimeSliceProperty); }
            set { SetValue(SecondTimeSliceProperty, value); }
        }

        /// <summary>
        /// The first time of the list.
        /// </summary>
        public TimeSpan MinValue
        {
            get { return (TimeSpan)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// The hours the list goes up to (and the most decimal hours that can be typed).
        /// </summary>
        public decimal MaxValue
        {
            get { return (decimal)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Where the open list shows while no time is set.
        /// </summary>
        public TimeSpan StartWorkTime
        {
            get { return (TimeSpan)GetValue(StartWorkTimeProperty); }
            set { SetValue(StartWorkTimeProperty, value); }
        }

        public TimeSpan EndWorkTime
        {
            get { return (TimeSpan)GetValue(EndWorkTimeProperty); }
            set { SetValue(EndWorkTimeProperty, value); }
        }

        public TimeSpan Value
        {
            get { return (TimeSpan)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double TotalMinutes
        {
            get { return (double)GetValue(TotalMinutesProperty); }
            set { SetValue(TotalMinutesProperty, value); }
        }

        private ObservableCollection<ComboBoxItemMinutes> Items
        {
            get { return (ObservableCollection<ComboBoxItemMinutes>)GetValue(ItemsSourceProperty); }
        }

        /// <summary>
        /// E.g. 90 minutes gives "1.50", always with two decimals and the current culture's decimal
        /// separator.
        /// </summary>
        public static string FromMinutesToDecimalString(double minutes)
        {
            return TimeSpan.FromMinutes(minutes).TotalHours.ToString("0.00");
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers come off the previous template's parts first, so a reapplied template
            // leaves no stale parts calling in.
            if (cmbTimeEditor != null)
            {
                cmbTimeEditor.PreviewTextInput -= cmbTimeEditor_PreviewTextInput;
                cmbTimeEditor.PreviewKeyDown -= cmbTimeEditor_PreviewKeyDown;
                cmbTimeEditor.SelectionChanged -= cmbTimeEditor_SelectionChanged;
                cmbTimeEditor.DropDownOpened -= cmbTimeEditor_DropDownOpened;
                cmbTimeEditor.Loaded -= CmbTimeEditor_Loaded;
                cmbTimeEditor.LostKeyboardFocus -= CmbTimeEditor_LostKeyboardFocus;
            }
            if (_upButton != null)
            {
                _upButton.Click -= UpButton_Click;
            }
            if (_downButton != null)
            {
                _downButton.Click -= DownButton_Click;
            }

            cmbTimeEditor = GetTemplateChild(PART_COMBO) as ComboBox;
            _upButton = GetTemplateChild(PART_UP) as ButtonBase;
            _downButton = GetTemplateChild(PART_DOWN) as ButtonBase;

            if (cmbTimeEditor != null)
            {
                // The combo box shows the private list property, so whatever ReloadCombo puts into
                // the collection appears in it.
                cmbTimeEditor.SetBinding(ItemsControl.ItemsSourceProperty,
                    new Binding { Source = this, Path = new PropertyPath(ItemsSourceProperty) });
                cmbTimeEditor.PreviewTextInput += cmbTimeEditor_PreviewTextInput;
                cmbTimeEditor.PreviewKeyDown += cmbTimeEditor_PreviewKeyDown;
                cmbTimeEditor.SelectionChanged += cmbTimeEditor_SelectionChanged;
                cmbTimeEditor.DropDownOpened += cmbTimeEditor_DropDownOpened;
                cmbTimeEditor.Loaded += CmbTimeEditor_Loaded;
                cmbTimeEditor.LostKeyboardFocus += CmbTimeEditor_LostKeyboardFocus;
            }
            if (_upButton != null)
            {
                _upButton.Click += UpButton_Click;
            }
            if (_downButton != null)
            {
                _downButton.Click += DownButton_Click;
            }

            // Fills the list now that the combo box exists and puts the current time into its
            // text.
            ReloadCombo();
        }

        /// <summary>
        /// Fills the list again from the slices, the limits and the time type, and shows the current time.
        /// </summary>
        public void ReloadCombo()
        {
            ObservableCollection<ComboBoxItemMinutes> items = Items;
            if (items == null)
            {
                return;
            }

            items.Clear();
            // In whole minutes: MaxValue 7.5 hours gives last = 450, and MinValue 0:10 gives first
            // = 10.
            int last = (int)(MaxValue * 60m);
            int first = (int)MinValue.TotalMinutes;
            int separator = TimeSliceSeparator * 60;
            // Counting always starts at 0, so entries fall on multiples of the step, and AddItem
            // drops those below first; e.g. with first 10 and 15-minute steps the list starts at
            // 0:15.
            int minutes = 0;

            // Worked case: separator 2 hours, steps 15 and 30, MaxValue 24 gives 0:00 to 1:45 (8
            // entries), the separator, then 2:00 to 23:30 (44), 53 in all. The > 0 checks keep a
            // zero step from looping forever.
            if (separator > 0 && FirstTimeSlice > 0)
            {
                for (; minutes < separator && minutes < last; minutes += FirstTimeSlice)
                {
                    AddItem(items, minutes, first);
                }
                items.Add(new ComboBoxItemMinutes { DisplayMemberPath = SeparatorText, SelectedValuePath = ComboBoxItemMinutes.SeparatorValue });
                // The second range starts exactly at the separator hour, even when the first loop
                // stopped on a step that does not divide it.
                minutes = separator;
            }
            if (SecondTimeSlice > 0)
            {
                for (; minutes < last; minutes += SecondTimeSlice)
                {
                    AddItem(items, minutes, first);
                }
            }

            // Rewrites the text from TotalMinutes after the rebuild, so it shows the current time
            // in the list's format.
            RefreshText();
        }

        /// <summary>
        /// Takes <see cref="TotalMinutes"/> as the time the user set: <see cref="Value"/> follows, the text
        /// shows it (decimal hours no more than <see cref="MaxValue"/>) and <see cref="ValueChanged"/> is raised.
        /// </summary>
        public void UpdateValue()
        {
            // The text is formatted before clamping; GetText already shows MaxValue for a larger
            // time, e.g. MaxValue 24 and 1500 minutes give text "24" and 1440 minutes.
            double minutes = TotalMinutes;
            string text = GetText(minutes);
            if (TimeType == TimeTypeEnum.Decimal && (decimal)minutes > MaxValue * 60m)
            {
                minutes = (double)(MaxValue * 60m);
            }

            // SetCurrentValue changes the value without replacing a binding set on the property,
            // so two-way bindings still carry it out.
            SetCurrentValue(TotalMinutesProperty, minutes);
            SetCurrentValue(ValueProperty, TimeSpan.FromMinutes(minutes));
            if (cmbTimeEditor != null)
            {
                cmbTimeEditor.Text = text;
            }

            // Raised on every call, including when the time is unchanged.
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs for settings applied before any template exists too; ReloadCombo then only fills
        /// the collection, since RefreshText needs the combo box.
        /// </summary>
        private static void OnListSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeEditor)d).ReloadCombo();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (TimeEditor)d;
            // Setting TotalMinutes calls OnTotalMinutesChanged, which sets Value to the same time;
            // the value is then unchanged, so the cycle stops. E.g. Value 1:30 gives 90.
            editor.SetCurrentValue(TotalMinutesProperty, ((TimeSpan)e.NewValue).TotalMinutes);
        }

        private static void OnTotalMinutesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (TimeEditor)d;
            editor.SetCurrentValue(ValueProperty, TimeSpan.FromMinutes((double)e.NewValue));
            // The text follows TotalMinutes after any change, whether from a binding or from the
            // user.
            editor.RefreshText();
        }

        private void InitFormatAndCultureValues()
        {
            // The current culture of the calling thread, e.g. ':' for times and '.' for decimals
            // in en-US.
            CultureInfo culture = CultureInfo.CurrentCulture;
            _timeSeparator = culture.DateTimeFormat.TimeSeparator;
            _decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
        }

        /// <summary>
        /// Reads the typed text as a time and shows it again in the editor's format. Text that is no time
        /// brings back the first entry of the list, or with <paramref name="clearOnInvalid"/> empties the editor.
        /// </summary>
        private void ValidateText(bool clearOnInvalid)
        {
            // Without a template there is no text to read.
            if (cmbTimeEditor == null)
            {
                return;
            }

            double minutes;
            // Empty text parses as 0 minutes, so clearing the box sets the time to zero rather
            // than counting as invalid.
            if (TryParseText(cmbTimeEditor.Text, out minutes))
            {
                SetCurrentValue(TotalMinutesProperty, minutes);
                UpdateValue();
                return;
            }

            if (clearOnInvalid)
            {
                // Resets the time to 0 and clears the selection; the SelectionChanged handler
                // ignores a change without added items.
                SetCurrentValue(TotalMinutesProperty, 0.0);
                cmbTimeEditor.SelectedIndex = -1;
                return;
            }

            // Falls back to the first entry not flagged IsSeparator, or to 0 when the list has
            // none.
            ComboBoxItemMinutes firstItem = Items?.FirstOrDefault(x => !x.IsSeparator);
            SetCurrentValue(TotalMinutesProperty, firstItem != null ? (double)firstItem.SelectedValuePath : 0.0);
            if (firstItem != null)
            {
                cmbTimeEditor.SelectedItem = firstItem;
                cmbTimeEditor.Text = firstItem.DisplayMemberPath;
            }
            // Writes the fallback time's text and raises ValueChanged for it.
            UpdateValue();
        }

        private int GetIntFromString(string text)
        {
            int value;
            // NumberStyles.None accepts digits only, with no sign or spaces; empty or overflowing
            // text gives 0, as for the empty minutes of "12:".
            return int.TryParse(text, NumberStyles.None, CultureInfo.CurrentCulture, out value) ? value : 0;
        }

        private void cmbTimeEditor_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed character must be a digit or a character of the separator for the current
            // TimeType, or the whole input is blocked; e.g. in Time type with ':', a typed 'a' or
            // '.' is rejected.
            string separator = TimeType == TimeTypeEnum.Decimal ? _decimalSeparator : _timeSeparator;
            foreach (char c in e.Text)
            {
                if (!char.IsDigit(c) && separator.IndexOf(c) < 0)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void cmbTimeEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    // Up goes to the earlier entry; marking the key handled stops the combo box's
                    // own navigation.
                    MoveSelection(-1);
                    e.Handled = true;
                    break;
                case Key.Down:
                    MoveSelection(1);
                    e.Handled = true;
                    break;
                case Key.Tab:
                // Tab and Enter check the typed text but stay unhandled, so Tab still moves focus.
                case Key.Enter:
                    ValidateText(false);
                    break;
            }
        }

        private void TimeEditor_Loaded(object sender, RoutedEventArgs e)
        {
            InitFormatAndCultureValues();
            ReloadCombo();
        }

        /// <summary>
        /// The editable text box of the combo box takes no more characters than a time of this type needs.
        /// </summary>
        private void CmbTimeEditor_Loaded(object sender, RoutedEventArgs e)
        {
            var combo = sender as ComboBox;
            var textBox = combo?.Template?.FindName("PART_EditableTextBox", combo) as TextBox;
            if (textBox != null)
            {
                // Five characters fit "hh:mm" with a one-character separator, e.g. "09:30"; six
                // are allowed for decimal hours.
                textBox.MaxLength = TimeType == TimeTypeEnum.Decimal ? 6 : 5;
            }
        }

        private void CmbTimeEditor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // LostKeyboardFocus bubbles from the combo box's inner parts, so moving between them
            // raises it too; the text is checked only once focus has left the combo box entirely.
            if (cmbTimeEditor != null && !cmbTimeEditor.IsKeyboardFocusWithin)
            {
                ValidateText(false);
            }
        }

        /// <summary>
        /// Opening the list fills it again and scrolls it to the current time (or to the start of work).
        /// </summary>
        private void cmbTimeEditor_DropDownOpened(object sender, EventArgs e)
        {
            // Rebuilding first means the scroll position is worked out on the current list.
            ReloadCombo();

            var combo = sender as ComboBox ?? cmbTimeEditor;
            var border = combo?.Template?.FindName("DropDownBorder", combo) as Border;
            var scrollViewer = border?.Child as ScrollViewer;
            ObservableCollection<ComboBoxItemMinutes> items = Items;
            if (scrollViewer == null || items == null || items.Count == 0)
            {
                return;
            }

            // TotalMinutes of 0 counts as no time set, so the list scrolls to StartWorkTime
            // instead.
            double minutes = TotalMinutes > 0 ? TotalMinutes : StartWorkTime.TotalMinutes;
            int index = IndexAtOrBefore(minutes);
            scrollViewer.UpdateLayout();
            // The offset is proportional to the index; in the 53-entry list above, StartWorkTime
            // 9:00 (540 minutes) is index 23, so the offset is 23/53 of the extent. UpdateLayout
            // runs first so ExtentHeight includes the rebuilt entries.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.ExtentHeight * Math.Max(index, 0) / items.Count);
        }

        /// <summary>
        /// Picking an entry sets its time; picking the separator moves to the entry on its far side from
        /// the one left.
        /// </summary>
        private void cmbTimeEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only clears the selection adds nothing and is ignored.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            var added = e.AddedItems[0] as ComboBoxItemMinutes;
            if (added == null)
            {
                return;
            }

            if (!added.IsSeparator)
            {
                // An ordinary entry's minutes become the time.
                SetCurrentValue(TotalMinutesProperty, (double)added.SelectedValuePath);
                UpdateValue();
                return;
            }

            ObservableCollection<ComboBoxItemMinutes> items = Items;
            // separatorIndex is -1 when no entry is flagged IsSeparator; that case returns below.
            int separatorIndex = items.IndexOf(items.FirstOrDefault(x => x.IsSeparator));
            var removed = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as ComboBoxItemMinutes : null;
            double previous;
            // The entry left is read back from its display text; without one, the move counts as
            // coming from 0 minutes.
            if (removed == null || !TryParseText(removed.DisplayMemberPath, out previous))
            {
                previous = 0;
            }

            // Coming from at or past the separator hour means moving up the list, so the entry
            // just above is taken, otherwise the one just below. E.g. with a 2-hour separator,
            // leaving 2:00 (120 minutes) selects 1:45, and leaving 1:45 selects 2:00.
            int target = previous >= TimeSliceSeparator * 60 ? separatorIndex - 1 : separatorIndex + 1;
            if (separatorIndex < 0 || target < 0 || target >= items.Count)
            {
                return;
            }

            SetCurrentValue(TotalMinutesProperty, (double)items[target].SelectedValuePath);
            if (cmbTimeEditor != null)
            {
                cmbTimeEditor.SelectedItem = items[target];
            }
            UpdateValue();
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            // Same direction as the Up key: one entry earlier.
            MoveSelection(-1);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            MoveSelection(1);
        }

        /// <summary>
        /// Selects the entry <paramref name="step"/> away from the selected one (from the typed time when
        /// none is selected), past the separator, round from one end of the list to the other.
        /// </summary>
        private void MoveSelection(int step)
        {
            ObservableCollection<ComboBoxItemMinutes> items = Items;
            if (cmbTimeEditor == null || items == null || items.Count == 0)
            {
                return;
            }

            int count = items.Count;
            int index = cmbTimeEditor.SelectedIndex;
            if (index < 0)
            {
                double minutes;
                index = TryParseText(cmbTimeEditor.Text, out minutes) ? IndexAtOrBefore(minutes) : -1;
                if (index < 0)
                {
                    // With no usable typed time, stepping down starts at index 0 and stepping up
                    // at the last entry, since -1 and count lie one step outside the list.
                    index = step > 0 ? -1 : count;
                }
            }

            int next = index;
            for (int i = 0; i < count; i++)
            {
                // The double modulo wraps in both directions: from index 0 with step -1 and 53
                // entries, ((0 - 1) % 53 + 53) % 53 = 52. Separator entries are passed over, with
                // at most count tries.
                next = ((next + step) % count + count) % count;
                if (!items[next].IsSeparator)
                {
                    break;
                }
            }

            ComboBoxItemMinutes item = items[next];
            // When the index changes, SelectionChanged sets the time and raises ValueChanged; the
            // time and text are then also set here directly.
            cmbTimeEditor.SelectedIndex = next;
            SetCurrentValue(TotalMinutesProperty, (double)item.SelectedValuePath);
            cmbTimeEditor.Text = item.DisplayMemberPath;
        }

        /// <summary>
        /// The index of the last entry of the list that is not after <paramref name="minutes"/>, or -1.
        /// </summary>
        private int IndexAtOrBefore(double minutes)
        {
            ObservableCollection<ComboBoxItemMinutes> items = Items;
            int index = -1;
            for (int i = 0; items != null && i < items.Count; i++)
            {
                // The last matching index wins, which in the ascending list is the nearest entry
                // at or below the time; e.g. 100 minutes in the list above gives index 6 (1:30).
                if (!items[i].IsSeparator && items[i].SelectedValuePath <= minutes)
                {
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Reads a text as minutes: decimal hours, or hours and minutes split by the time separator, or
        /// digits alone (up to two are hours; with more, the last two are the minutes). An empty text is 0,
        /// and so is a time too large to hold.
        /// </summary>
        private bool TryParseText(string text, out double minutes)
        {
            minutes = 0;
            // Null and surrounding spaces are dropped; empty text is valid and means 0 minutes.
            text = (text ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                return true;
            }

            if (TimeType == TimeTypeEnum.Decimal)
            {
                decimal hours;
                // AllowDecimalPoint permits only digits and the culture's decimal separator, with
                // no sign or thousands separator; e.g. "1.5" gives 90 minutes, and "30" with
                // MaxValue 24 is clamped to 1440.
                if (!decimal.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out hours))
                {
                    return false;
                }
                minutes = (double)(Math.Min(hours, MaxValue) * 60m);
                return true;
            }

            string hoursText;
            string minutesText;
            // E.g. "9:30" splits at ':' into 9 and 30, "930" splits into "9" and "30", and "12" is
            // 12 hours, giving 570, 570 and 720 minutes.
            int separatorIndex = text.IndexOf(_timeSeparator, StringComparison.Ordinal);
            if (separatorIndex >= 0)
            {
                hoursText = text.Substring(0, separatorIndex);
                minutesText = text.Substring(separatorIndex + _timeSeparator.Length);
            }
            else if (text.Length <= 2)
            {
                hoursText = text;
                minutesText = string.Empty;
            }
            else
            {
                hoursText = text.Substring(0, text.Length - 2);
                minutesText = text.Substring(text.Length - 2);
            }

            // IsDigits is true for an empty part, so "12:" and ":30" are accepted, with the
            // missing part read as 0.
            if (!IsDigits(hoursText) || !IsDigits(minutesText))
            {
                return false;
            }

            try
            {
                // Minutes above 59 roll into hours, e.g. "1:75" is 135 minutes; the Time type
                // applies no upper limit.
                minutes = new TimeSpan(GetIntFromString(hoursText), GetIntFromString(minutesText), 0).TotalMinutes;
            }
            catch (ArgumentOutOfRangeException)
            {
                // Only a total too large for TimeSpan throws, and it is read as 0.
                minutes = 0;
            }
            return true;
        }

        private static bool IsDigits(string text)
        {
            return text.All(char.IsDigit);
        }

        private string GetText(double minutes)
        {
            if (TimeType == TimeTypeEnum.Decimal)
            {
                return (decimal)minutes > MaxValue * 60m
                    ? MaxValue.ToString(CultureInfo.CurrentCulture)
                    : FromMinutesToDecimalString(minutes);
            }

            TimeSpan time = TimeSpan.FromMinutes(minutes);
            // Hours are not wrapped into days, so 1500 minutes is "25:00"; the "00" format keeps
            // two digits, e.g. 570 is "09:30".
            return ((long)time.TotalHours).ToString("00") + _timeSeparator + time.Minutes.ToString("00");
        }

        private void RefreshText()
        {
            if (cmbTimeEditor != null)
            {
                cmbTimeEditor.Text = GetText(TotalMinutes);
            }
        }

        private void AddItem(ObservableCollection<ComboBoxItemMinutes> items, int minutes, int first)
        {
            // Entries below MinValue's minutes are skipped, not shifted, so the rest stay on
            // multiples of the step.
            if (minutes >= first)
            {
                items.Add(new ComboBoxItemMinutes { DisplayMemberPath = GetText(minutes), SelectedValuePath = minutes });
            }
        }
    }
}

/*
 * A date is kept in SelectedDate and shown as text, and a day picked in a calendar popup flows
 * back into that property. OnApplyTemplate finds the named parts and wires their handlers. Any
 * part may be missing, so every use checks it for null. A pick runs Changed_SelectedDate, which
 * stores the date (the property callback refreshes the text), closes the popup and only then
 * raises SelectedDateChanged, so handlers read the new value. Setting SelectedDate from code or a
 * binding updates the text but raises no event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// A date shown as text, with a button that opens a calendar in a popup and a button that jumps the
    /// calendar to today. Picking a day in the calendar sets <see cref="SelectedDate"/> and raises
    /// <see cref="SelectedDateChanged"/>.
    /// </summary>
    [TemplatePart(Name = PART_BUTTON_CALENDAR, Type = typeof(Button))]
    [TemplatePart(Name = PART_BUTTON_ACTUAL_DAY, Type = typeof(Button))]
    [TemplatePart(Name = PART_CALENDAR, Type = typeof(Calendar))]
    [TemplatePart(Name = PART_TEXT_BLOCK_DATE_TIME, Type = typeof(TextBlock))]
    [TemplatePart(Name = PART_POPUP_CALENDAR, Type = typeof(Popup))]
    public class DatePickerCustom : Control
    {
        /// <summary>
        /// Binds two-way by default, so a calendar pick writes back to the bound source. Every
        /// change, whether it comes from code, a binding or a pick, runs OnFirstPropertyChanged,
        /// which refreshes the text.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty =
            DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(DatePickerCustom),
                new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFirstPropertyChanged));

        /// <summary>
        /// The event bubbles up from the picker, so a parent can handle picks from any picker
        /// inside it. Only RaiseDateChanged raises it, after a calendar pick.
        /// </summary>
        public static readonly RoutedEvent DateChanged =
            EventManager.RegisterRoutedEvent("SelectedDateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DatePickerCustom));

        private const string PART_BUTTON_CALENDAR = "PART_ButtonCalendar";
        private const string PART_BUTTON_ACTUAL_DAY = "PART_ButtonActualDay";
        private const string PART_CALENDAR = "PART_Calendar";
        private const string PART_TEXT_BLOCK_DATE_TIME = "PART_TextBlockDateTime";
        private const string PART_POPUP_CALENDAR = "PART_PopupCalendar";

        private Button _buttonCalendar;
        private Button _buttonActualDay;
        private Calendar _calendar;
        private TextBlock _textBlockDateTime;
        private Popup _popupCalendar;

        static DatePickerCustom()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DatePickerCustom), new FrameworkPropertyMetadata(typeof(DatePickerCustom)));
        }

        public DatePickerCustom()
        {
            // The metadata default is the time the type was loaded; a new picker starts from now.
            SetCurrentValue(SelectedDateProperty, DateTime.Now);
            // LostKeyboardFocus is routed, so this handler runs when focus leaves any element
            // inside the picker, not only the picker itself.
            LostKeyboardFocus += LostFocusButton;
        }

        public event RoutedEventHandler SelectedDateChanged
        {
            add { AddHandler(DateChanged, value); }
            remove { RemoveHandler(DateChanged, value); }
        }

        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers on the parts of a previous template are removed first, so a replaced
            // template does not keep driving this picker.
            if (_buttonCalendar != null)
            {
                _buttonCalendar.Click -= Click_ButtonCalendar;
            }
            if (_buttonActualDay != null)
            {
                _buttonActualDay.Click -= Click_ButtonActualDay;
            }
            if (_calendar != null)
            {
                _calendar.SelectedDatesChanged -= Changed_SelectedDate;
            }

            _buttonCalendar = GetTemplateChild(PART_BUTTON_CALENDAR) as Button;
            _buttonActualDay = GetTemplateChild(PART_BUTTON_ACTUAL_DAY) as Button;
            _calendar = GetTemplateChild(PART_CALENDAR) as Calendar;
            _textBlockDateTime = GetTemplateChild(PART_TEXT_BLOCK_DATE_TIME) as TextBlock;
            _popupCalendar = GetTemplateChild(PART_POPUP_CALENDAR) as Popup;

            if (_buttonCalendar != null)
            {
                _buttonCalendar.Click += Click_ButtonCalendar;
            }
            if (_buttonActualDay != null)
            {
                _buttonActualDay.Click += Click_ButtonActualDay;
            }
            if (_calendar != null)
            {
                _calendar.SelectedDatesChanged += Changed_SelectedDate;
            }
            // A date set before the template existed found no text block in ShowDate, so it is
            // shown now.
            ShowDate(SelectedDate);
        }

        private static void OnFirstPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DatePickerCustom)d).ShowDate((DateTime)e.NewValue);
        }

        private void ShowDate(DateTime date)
        {
            if (_textBlockDateTime != null)
            {
                // Uses the current culture's short-date pattern; the time of day is not shown.
                _textBlockDateTime.Text = date.ToShortDateString();
            }
        }

        private void Changed_SelectedDate(object sender, SelectionChangedEventArgs e)
        {
            // The calendar's selection is null when it was cleared. Then the popup only closes,
            // and SelectedDate and the event stay as they were.
            DateTime? picked = _calendar?.SelectedDate;
            if (picked.HasValue)
            {
                // Setting the property runs OnFirstPropertyChanged first, so the text is updated
                // before the popup closes and the event goes out.
                SelectedDate = picked.Value;
                ClosePopup();
                RaiseDateChanged();
            }
            else
            {
                ClosePopup();
            }
        }

        private void Click_ButtonActualDay(object sender, RoutedEventArgs e)
        {
            if (_calendar != null)
            {
                // Setting the calendar's selection to today goes through Changed_SelectedDate like
                // a pick, but only when it changes that selection. If today was already selected,
                // nothing is stored or raised.
                _calendar.DisplayDate = DateTime.Today;
                _calendar.SelectedDate = DateTime.Today;
            }
            if (_popupCalendar != null)
            {
                _popupCalendar.IsOpen = true;
            }
        }

        private void LostFocusButton(object sender, RoutedEventArgs e)
        {
            // Focus that moves into the calendar of the popup stays within the picker.
            if (!IsKeyboardFocusWithin)
            {
                ClosePopup();
            }
        }

        private void Click_ButtonCalendar(object sender, RoutedEventArgs e)
        {
            if (_calendar != null)
            {
                // Only the shown month follows SelectedDate; the calendar's own selection is left
                // as it was.
                _calendar.DisplayDate = SelectedDate;
            }
            if (_popupCalendar != null)
            {
                _popupCalendar.IsOpen = true;
            }
        }

        private void ClosePopup()
        {
            if (_popupCalendar != null)
            {
                _popupCalendar.IsOpen = false;
            }
        }

        private void RaiseDateChanged()
        {
            // The picker is the source, so bubbling handlers see it rather than the inner
            // calendar.
            RaiseEvent(new RoutedEventArgs(DateChanged, this));
        }
    }
}

/*
 * Time slots for one day are listed in combo, and the chosen slot is kept in SelectedHour.
 * Changing StartHour, MinutesTimeSlice or HidePreviousHours rebuilds the list through FillHours. A
 * SelectedHour set from code or a binding is snapped by SelectFrom to the first slot at or after
 * it. Only a selection made in the list raises SelectedHourChanged. The shared _isSelecting flag
 * keeps these paths from re-entering each other.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// Picks an hour of the day of <see cref="StartHour"/> from a list in steps of
    /// <see cref="MinutesTimeSlice"/> minutes (from <see cref="StartHour"/> on, with
    /// <see cref="HidePreviousHours"/>).
    /// </summary>
    public partial class HourPicker : UserControl
    {
        /// <summary>
        /// Like the SelectedHour default, this date is taken once, when the type is initialized,
        /// not for each picker.
        /// </summary>
        public static readonly DependencyProperty StartHourProperty =
            DependencyProperty.Register("StartHour", typeof(DateTime), typeof(HourPicker),
                new PropertyMetadata(DateTime.Today, OnListSettingChanged));

        public static readonly DependencyProperty MinutesTimeSliceProperty =
            DependencyProperty.Register("MinutesTimeSlice", typeof(int), typeof(HourPicker),
                new PropertyMetadata(30, OnListSettingChanged));

        public static readonly DependencyProperty HidePreviousHoursProperty =
            DependencyProperty.Register("HidePreviousHours", typeof(bool), typeof(HourPicker),
                new PropertyMetadata(false, OnListSettingChanged));

        public static readonly DependencyProperty SelectedHourProperty =
            DependencyProperty.Register("SelectedHour", typeof(DateTime), typeof(HourPicker),
                new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedHourChanged));

        /// <summary>
        /// True while this class itself changes the list, its selection or SelectedHour. The
        /// selection handler and SelectFrom then return at once, so such a change never echoes back
        /// or raises SelectedHourChanged.
        /// </summary>
        private bool _isSelecting;

        public HourPicker()
        {
            InitializeComponent();
            FillHours();
        }

        /// <summary>
        /// Raised when the user picks an hour.
        /// </summary>
        public event EventHandler SelectedHourChanged;

        public DateTime StartHour
        {
            get { return (DateTime)GetValue(StartHourProperty); }
            set { SetValue(StartHourProperty, value); }
        }

        public int MinutesTimeSlice
        {
            get { return (int)GetValue(MinutesTimeSliceProperty); }
            set { SetValue(MinutesTimeSliceProperty, value); }
        }

        public bool HidePreviousHours
        {
            get { return (bool)GetValue(HidePreviousHoursProperty); }
            set { SetValue(HidePreviousHoursProperty, value); }
        }

        public DateTime SelectedHour
        {
            get { return (DateTime)GetValue(SelectedHourProperty); }
            set { SetValue(SelectedHourProperty, value); }
        }

        private static void OnListSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HourPicker)d).FillHours();
        }

        private static void OnSelectedHourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HourPicker)d).SelectFrom((DateTime)e.NewValue);
        }

        /// <summary>
        /// Lists the hours of the day of <see cref="StartHour"/> and selects the first from it on.
        /// </summary>
        private void FillHours()
        {
            // A callback that runs before InitializeComponent has assigned combo finds it null;
            // the constructor fills the list afterwards.
            if (combo == null)
            {
                return;
            }

            _isSelecting = true;
            try
            {
                combo.Items.Clear();
                // A slice of zero or less would never carry the loop past the day, so the list is
                // left empty instead.
                if (MinutesTimeSlice > 0)
                {
                    DateTime day = StartHour.Date;
                    // Slots start at midnight, not at StartHour. With 30 minutes the list is 00:00
                    // to 23:30, 48 slots. With 50 minutes it ends at 23:20, because the next slot
                    // falls on the next day.
                    for (DateTime hour = day; hour < day.AddDays(1); hour = hour.AddMinutes(MinutesTimeSlice))
                    {
                        // Example: with HidePreviousHours on, StartHour 09:10 and 30-minute slots,
                        // the list starts at 09:30.
                        if (!HidePreviousHours || hour >= StartHour)
                        {
                            combo.Items.Add(hour);
                        }
                    }
                }
            }
            finally
            {
                _isSelecting = false;
            }

            SelectFrom(StartHour);
        }

        /// <summary>
        /// Selects the first hour of the list from <paramref name="value"/> on; with none, the selection stays.
        /// </summary>
        private void SelectFrom(DateTime value)
        {
            if (combo == null || _isSelecting)
            {
                return;
            }

            // The cast to object makes FirstOrDefault return null when no slot is late enough,
            // instead of DateTime.MinValue. Example: a value of 09:10 with 30-minute slots selects
            // 09:30, and a value after the last slot selects nothing.
            object hour = combo.Items.Cast<DateTime>().Where(x => x >= value).Cast<object>().FirstOrDefault();
            if (hour == null)
            {
                return;
            }

            _isSelecting = true;
            try
            {
                combo.SelectedItem = hour;
                // SetCurrentValue keeps any binding on SelectedHour. Its callback reaches
                // SelectFrom again but returns at once because of the flag.
                SetCurrentValue(SelectedHourProperty, (DateTime)hour);
            }
            finally
            {
                _isSelecting = false;
            }
        }

        private void Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the list leaves SelectedItem null, which is ignored here.
            if (_isSelecting || !(combo.SelectedItem is DateTime))
            {
                return;
            }

            _isSelecting = true;
            try
            {
                SetCurrentValue(SelectedHourProperty, (DateTime)combo.SelectedItem);
            }
            finally
            {
                _isSelecting = false;
            }
            // The event is raised after the flag is reset, so a handler can set this picker's
            // properties and have them processed normally.
            SelectedHourChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

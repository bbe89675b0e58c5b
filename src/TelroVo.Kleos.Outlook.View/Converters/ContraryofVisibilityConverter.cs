/*
 * Flips a visibility so that one element shows exactly when another does not.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// Visible: Collapsed; Collapsed or Hidden: Visible.
    /// </summary>
    public class ContraryofVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than Visible becomes Visible. That includes Hidden, null and values
            // that are not a Visibility.
            return value is Visibility && (Visibility)value == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back uses the same mapping, so Visible and Collapsed turn into each other in both
            // directions and a two-way binding round-trips them. Hidden comes back as Visible.
            return value is Visibility && (Visibility)value == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}

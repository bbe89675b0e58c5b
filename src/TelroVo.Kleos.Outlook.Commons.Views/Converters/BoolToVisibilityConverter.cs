/*
 * Turns a bool into Visibility, with the parameter choosing how false is shown.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.Commons.Views.Converters
{
    /// <summary>
    /// true gives Visible; false gives Hidden when the parameter says "Hidden", otherwise Collapsed.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool, or the cast throws.
            if ((bool)value)
            {
                return Visibility.Visible;
            }

            // The match is case-insensitive, so "hidden" also gives Hidden. A null parameter
            // becomes an empty string and gives Collapsed.
            return string.Equals(System.Convert.ToString(parameter), "Hidden", StringComparison.OrdinalIgnoreCase)
                ? Visibility.Hidden
                : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

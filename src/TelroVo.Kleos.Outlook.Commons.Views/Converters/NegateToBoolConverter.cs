/*
 * Two-way boolean negation for bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.Commons.Views.Converters
{
    public class NegateToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool, or the cast throws.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negation is its own inverse, so writing back uses the same step.
            return !(bool)value;
        }
    }
}

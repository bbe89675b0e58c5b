using System;
using System.Globalization;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// Opens the one expander of a group whose parameter is the bound value: true when the value equals
    /// the parameter; back, an opened expander gives its parameter.
    /// </summary>
    public class ExpanderToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? parameter : null;
        }
    }
}

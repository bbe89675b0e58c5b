/*
 * Inverts visibility, treating Hidden and Collapsed alike.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.Commons.Views.Converters
{
    public class NegateVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Visible gives Collapsed, while Hidden and Collapsed both give Visible. A value that
            // is not a Visibility makes the cast throw.
            return (Visibility)value == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

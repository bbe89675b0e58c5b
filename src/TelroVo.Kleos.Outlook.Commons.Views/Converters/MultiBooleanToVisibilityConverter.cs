using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.Commons.Views.Converters
{
    /// <summary>
    /// Collapsed as soon as one of the values is false; values that are not bool are ignored.
    /// </summary>
    public class MultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (object value in values)
            {
                if (value is bool flag && !flag)
                {
                    return Visibility.Collapsed;
                }
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

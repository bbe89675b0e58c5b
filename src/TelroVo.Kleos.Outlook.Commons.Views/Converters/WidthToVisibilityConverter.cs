using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.Commons.Views.Converters
{
    /// <summary>
    /// Shows an element only when the widths it needs fit into the available width.
    /// Values: [0] available width, [1] width when signed in, [2] width when signed out,
    /// [3] width always needed, [4] signed-in flag.
    /// </summary>
    public class WidthToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double available = (double)values[0];
            double needed = 0;
            for (int i = 1; i < values.Length; i++)
            {
                bool logged = values[4] is bool flag && flag;
                if (i == 1 && logged)
                {
                    needed += (double)values[1];
                }
                else if (i == 2 && !logged && values[2] is double signedOutWidth)
                {
                    needed += signedOutWidth;
                }
                else if (i == 3)
                {
                    needed += (double)values[3];
                }
            }

            return needed < available ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

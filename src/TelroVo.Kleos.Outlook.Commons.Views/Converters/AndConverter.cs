/*
 * Logical AND over bound bool values, returning false at the first false value.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.Commons.Views.Converters
{
    public class AndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (object value in values)
            {
                // Every value must be a bool, or the cast throws. An empty array gives true.
                if (!(bool)value)
                {
                    return false;
                }
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Writes the same bool back to every source.
            return targetTypes.Select(_ => (object)(bool)value).ToArray();
        }
    }
}

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The height of a row that shares the page when true (half a star); when false, the parameter says
    /// which row it is: "0" keeps 95 pixels, any other none.
    /// </summary>
    public class BoolToRowHeigth : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value)
            {
                return new GridLength(0.5, GridUnitType.Star);
            }
            return System.Convert.ToString(parameter, CultureInfo.InvariantCulture) == "0"
                ? new GridLength(95, GridUnitType.Pixel)
                : new GridLength(0, GridUnitType.Pixel);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

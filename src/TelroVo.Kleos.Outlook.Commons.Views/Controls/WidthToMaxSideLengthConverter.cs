/*
 * Binding converter that clamps a width to a minimum side length of 60, using the same threshold
 * as the small branch of ProgressRing.SetEllipseGeometry.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.Commons.Views.Controls
{
    /// <summary>
    /// Side length of the progress ring for a width: never below 60.
    /// </summary>
    internal class WidthToMaxSideLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double width)
            {
                // For example, 40 gives 60.0, 60 gives 60.0 and 120 gives 120.
                return width <= 60 ? 60.0 : width;
            }

            // Any value that is not a double, including null, gives null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

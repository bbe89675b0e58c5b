using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The colour of a folder icon: the default folder (true) stands out.
    /// </summary>
    public class ChangeDefaultImageColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? ViewBrushes.Accent : ViewBrushes.Neutral;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

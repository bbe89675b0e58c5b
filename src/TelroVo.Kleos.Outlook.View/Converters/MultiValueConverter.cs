using System;
using System.Globalization;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The colour of a folder from three flags [is the default folder, is selected, ...]: the default
    /// folder stands out; any other has the neutral colour unless it is selected, when it takes none
    /// (the selection colours it).
    /// </summary>
    public class MultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2 || !(values[0] is bool))
            {
                return null;
            }
            if ((bool)values[0])
            {
                return ViewBrushes.Accent;
            }
            return values[1] is bool && (bool)values[1] ? null : ViewBrushes.Neutral;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// Whether a tab header's text fits: values are [the width available, the visibility of the header's
    /// other content, the widths it takes...] and the parameter a margin. Without the other content the
    /// text shows; with it, the text shows only when the widths and the margin fit in the width available.
    /// </summary>
    public class TabItemTextBlockConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2 || !(values[1] is Visibility) || (Visibility)values[1] != Visibility.Visible)
            {
                return Visibility.Visible;
            }

            double available = System.Convert.ToDouble(values[0], CultureInfo.InvariantCulture);
            double used = values.Skip(2).Sum(x => System.Convert.ToDouble(x, CultureInfo.InvariantCulture));
            double margin = parameter == null ? 0 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            return used + margin > available ? Visibility.Collapsed : Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

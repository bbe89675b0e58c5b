using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The answer to a date question, kept as yyyyMMdd, as a date to pick, and back. An answer that is no
    /// date leaves the picker as it is.
    /// </summary>
    public class DateAnswerConverter : IValueConverter
    {
        private const string DateFormat = "yyyyMMdd";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime date;
            return DateTime.TryParseExact(value as string, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                ? (object)date
                : DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime ? ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture) : null;
        }
    }
}

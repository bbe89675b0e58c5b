using System;
using System.Globalization;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The icon of a file name; no name gives the icon of an unknown file.
    /// </summary>
    public class FileExtToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fileName = value as string;
            return string.IsNullOrEmpty(fileName) ? FileIcons.Unknown : FileIcons.ForFileName(fileName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

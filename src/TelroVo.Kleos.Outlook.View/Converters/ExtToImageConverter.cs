/*
 * Maps a whole file name to an icon resource name through FileIcons.ForFileName, which uses the
 * text after the last dot. The value goes through ToString first, so values that are not strings
 * are looked up by their text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The icon of a file name.
    /// </summary>
    public class ExtToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FileIcons.ForFileName(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

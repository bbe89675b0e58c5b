/*
 * Maps a bare file extension to an icon resource name through the shared FileIcons table.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The icon of a file extension.
    /// </summary>
    public class ExtensionToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var extension = value as string;
            // Null, empty or non-string values give the unknown icon before any lookup. Otherwise
            // ForExtension drops the leading dot and lower-cases the rest, so ".PDF" and "pdf"
            // give the same icon.
            return string.IsNullOrEmpty(extension) ? FileIcons.Unknown : FileIcons.ForExtension(extension);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

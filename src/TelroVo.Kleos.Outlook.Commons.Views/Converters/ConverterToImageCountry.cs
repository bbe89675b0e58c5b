/*
 * Turns a two-letter code into a ".xaml" resource name. Known codes map to a country name, and any
 * other code is used as it stands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.Commons.Views.Converters
{
    /// <summary>
    /// Gives the name of the flag icon of a country code.
    /// </summary>
    public class ConverterToImageCountry : IValueConverter
    {
        /// <summary>
        /// The comparer is ordinal and case-sensitive, so only the lowercase codes listed here
        /// match. "FR", for example, is not found.
        /// </summary>
        private static readonly Dictionary<string, string> _flags = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "be", "belgium" },
            { "cz", "czech-republic" },
            { "de", "germany" },
            { "es", "spain" },
            { "fr", "france" },
            { "it", "italy" },
            { "nl", "netherlands" },
            { "pl", "poland" },
            { "se", "sweden" },
            { "ww", "worldwide" }
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var code = value as string;
            string name;
            // An unknown or differently cased code passes through, so "us" gives "us.xaml". A null
            // or non-string value gives just ".xaml".
            if (code == null || !_flags.TryGetValue(code, out name))
            {
                name = code;
            }

            return name + ".xaml";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

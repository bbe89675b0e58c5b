/*
 * Shows an element only when a bound collection has at least one item. The binding is one-way,
 * because ConvertBack throws.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// A collection with items: Visible; an empty one (or none): Collapsed.
    /// </summary>
    public class CollectionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var items = value as IEnumerable;
            // A string is also an IEnumerable of its characters, so it is ruled out, or any
            // non-empty text would count as a full collection. Cast<object>().Any() works on
            // non-generic collections and stops at the first item.
            return items != null && !(value is string) && items.Cast<object>().Any() ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

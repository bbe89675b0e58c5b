/*
 * Chooses the icon resource name of an info panel from its state. The binding is one-way, because
 * ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TelroVo.Kleos.Outlook.View.Controls;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The icon of an info panel by its state; none for a state without one.
    /// </summary>
    public class InfoPanelStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The nullable cast gives null for null or any value that is not an
            // InfoPanelStateEnum, so such values reach the default.
            switch (value as InfoPanelStateEnum?)
            {
                case InfoPanelStateEnum.Info:
                    return "info.xaml";
                case InfoPanelStateEnum.Positive:
                    return "check.xaml";
                case InfoPanelStateEnum.Inconclusive:
                    return "sign_warning.xaml";
                case InfoPanelStateEnum.Negative:
                    return "sign_error.xaml";
                default:
                    // Unlike the two colour converters, which fall back to the info colours, a
                    // state with no case here gets an empty name and so no icon.
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

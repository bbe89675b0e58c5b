/*
 * Picks the strong brush for the panel's border and icon from its state. The cases mirror
 * InfoPanelTypeBackgroundConverter, so a new state needs a case in both.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TelroVo.Kleos.Outlook.View.Controls;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The colour of an info panel's border and icon by its state.
    /// </summary>
    public class InfoPanelTypeToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The nullable cast sends null and values of other types to the default.
            switch (value as InfoPanelStateEnum?)
            {
                case InfoPanelStateEnum.Positive:
                    return ViewBrushes.Positive;
                case InfoPanelStateEnum.Inconclusive:
                    return ViewBrushes.Inconclusive;
                case InfoPanelStateEnum.Negative:
                    return ViewBrushes.Negative;
                default:
                    // Info, unknown states and values that are not a state all fall back to the
                    // info colour.
                    return ViewBrushes.Info;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

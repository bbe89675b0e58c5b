/*
 * Picks the panel's light background brush from its state. It works alongside
 * InfoPanelTypeToBrushConverter, which gives the matching strong colour for the same state.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TelroVo.Kleos.Outlook.View.Controls;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The background of an info panel by its state.
    /// </summary>
    public class InfoPanelTypeBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The nullable cast sends null and values of other types to the default.
            switch (value as InfoPanelStateEnum?)
            {
                case InfoPanelStateEnum.Positive:
                    return ViewBrushes.PositiveBackground;
                case InfoPanelStateEnum.Inconclusive:
                    return ViewBrushes.InconclusiveBackground;
                case InfoPanelStateEnum.Negative:
                    return ViewBrushes.NegativeBackground;
                default:
                    // The Info state, any state with no case above, null, and values of other
                    // types all share the info background.
                    return ViewBrushes.InfoBackground;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System.Windows;
using System.Windows.Media;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// The brush that marks the focused box: the resource "BorderFocusBrush" where the element finds one.
    /// </summary>
    internal static class FocusBrushes
    {
        public const string BorderFocusBrushKey = "BorderFocusBrush";

        public static Brush Find(FrameworkElement element)
        {
            return element.TryFindResource(BorderFocusBrushKey) as Brush ?? Brushes.SteelBlue;
        }
    }
}

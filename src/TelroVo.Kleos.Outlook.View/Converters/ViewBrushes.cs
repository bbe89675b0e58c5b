/*
 * Keeps one shared brush per colour for the converters to return. Each converter call hands back
 * these instances rather than creating new brushes.
 */
using System.Windows.Media;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The colours the converters give.
    /// </summary>
    internal static class ViewBrushes
    {
        /// <summary>
        /// Accent and Info hold the same colour values but are separate brush instances, so
        /// changing one value here does not change the other.
        /// </summary>
        public static readonly SolidColorBrush Accent = Frozen(Color.FromRgb(0x00, 0x7A, 0xC3));
        public static readonly SolidColorBrush Neutral = Frozen(Color.FromRgb(0x70, 0x70, 0x70));
        public static readonly SolidColorBrush Info = Frozen(Color.FromRgb(0x00, 0x7A, 0xC3));
        public static readonly SolidColorBrush InfoBackground = Frozen(Color.FromRgb(0xE5, 0xF1, 0xF9));
        public static readonly SolidColorBrush Positive = Frozen(Color.FromRgb(0x2E, 0x7D, 0x32));
        public static readonly SolidColorBrush PositiveBackground = Frozen(Color.FromRgb(0xE8, 0xF5, 0xE9));
        public static readonly SolidColorBrush Inconclusive = Frozen(Color.FromRgb(0xE6, 0x8A, 0x00));
        public static readonly SolidColorBrush InconclusiveBackground = Frozen(Color.FromRgb(0xFF, 0xF4, 0xE0));
        public static readonly SolidColorBrush Negative = Frozen(Color.FromRgb(0xC6, 0x28, 0x28));
        public static readonly SolidColorBrush NegativeBackground = Frozen(Color.FromRgb(0xFD, 0xEC, 0xEA));

        /// <summary>
        /// A frozen brush is read-only, so a single static instance can serve every binding and be
        /// used from any thread. Any attempt to change it throws.
        /// </summary>
        private static SolidColorBrush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}

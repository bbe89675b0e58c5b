/*
 * Extension methods that compare doubles within double.Epsilon.
 */
using System;

namespace TelroVo.Kleos.Outlook.Commons
{
    public static class DoubleExtensions
    {
        public static bool IsEqualTo(this double a, double b)
        {
            // double.Epsilon is the smallest positive double, so this holds only for identical
            // values or neighbours one Epsilon apart. Any comparison involving NaN gives false.
            return Math.Abs(a - b) <= double.Epsilon;
        }

        public static bool IsNotEqualTo(this double a, double b)
        {
            return !a.IsEqualTo(b);
        }
    }
}

using System;

namespace Clicker.Core
{
    /// <summary>
    /// Number helpers for doubles.
    /// </summary>
    public static class MathsUtils
    {
        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>Cuts value down (towards zero) to the given number of decimals: 1.27 to 1 decimal is 1.2.</summary>
        public static double Truncate(double value, int decimals)
        {
            double scale = Math.Pow(10.0, decimals);
            return Math.Truncate(value * scale) / scale;
        }
    }
}

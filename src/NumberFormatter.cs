/*
 * Shortens a number by dividing it by 1000 per step and appending that step's suffix. Past T the
 * suffix is two letters from a to z, so group 5 gives aa and group 31 gives ba. NaN and infinities
 * print as 0.
 */
using System;
using System.Globalization;

/// <summary>
/// Writes large numbers shortened with a suffix per thousand (K, M, B, T, then aa, ab, ...).
/// </summary>
public static class NumberFormatter
{
    private static readonly string[] s_suffixes = { "", "K", "M", "B", "T" };

    public static string NumberToString(double value, int precision = 0, bool trimTrailingZeros = false, bool useSuffix = true)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            return "0";
        }
        int group = 0;
        double shown = value;
        if (useSuffix)
        {
            // Example: 1,234,567 divides twice to 1.234567, giving group 2, so precision 2 prints
            // 1.23M.
            while (Math.Abs(shown) >= 1000 && group < 1000)
            {
                shown /= 1000;
                group++;
            }
        }
        if (group == 0 && useSuffix)
        {
            // Whole numbers under 1000 lose their decimals: 42.0 with precision 2 prints 42, but
            // 42.5 prints 42.50.
            precision = Math.Abs(value) < 1000 && value == Math.Floor(value) ? 0 : precision;
        }
        // The N form groups thousands with commas, so 1234 with useSuffix false prints 1,234.
        string format = trimTrailingZeros ? "0." + new string('#', Math.Max(0, precision)) : "N" + Math.Max(0, precision);
        string number = shown.ToString(format, CultureInfo.InvariantCulture).TrimEnd('.');
        return number + Suffix(group);
    }

    static string Suffix(int group)
    {
        if (group < s_suffixes.Length)
        {
            return s_suffixes[group];
        }
        int index = group - s_suffixes.Length;
        return new string((char)('a' + index / 26 % 26), 1) + (char)('a' + index % 26);
    }
}

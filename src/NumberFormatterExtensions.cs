using MelriLor.Localisation;

/// <summary>
/// Lets a number call the currency format, or the whole-number format of the current language,
/// directly.
/// </summary>
public static class NumberFormatterExtensions
{
    public static string CurrencyToString(this double value, int precision = 2, bool trimTrailingZeros = false, bool useSuffix = true)
    {
        return NumberFormatter.NumberToString(value, precision, trimTrailingZeros, useSuffix);
    }

    public static string CurrencyToString(this int value, int precision = 2, bool trimTrailingZeros = false, bool useSuffix = true)
    {
        return NumberFormatter.NumberToString(value, precision, trimTrailingZeros, useSuffix);
    }

    /// <summary>
    /// A whole number with the current language's group separators, such as 1,234 or 1.234.
    /// </summary>
    public static string ToStringStandard(this long value)
    {
        return value.ToString("N0", LocalisationCultureInfo.CultureInfo);
    }

    public static string ToStringStandard(this int value)
    {
        return ((long)value).ToStringStandard();
    }
}

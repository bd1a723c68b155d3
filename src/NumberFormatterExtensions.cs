/// <summary>
/// Lets a number call the currency format directly.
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
}

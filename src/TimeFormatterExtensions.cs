/*
 * Lets a double call TimeFormatter.TimeToString directly, passing precision through.
 */
using GalrorelClicker.Scripts.Helpers;

public static class TimeFormatterExtensions
{
    public static string TimeToString(this double time, int precision = 0)
    {
        return TimeFormatter.TimeToString(time, precision);
    }
}

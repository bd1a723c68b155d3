using System;
using System.Globalization;

/// <summary>
/// Writes a duration in seconds as its two largest units ("2d 5h", "3m 07s"); under a minute,
/// precision gives the decimals of the seconds.
/// </summary>
public static class TimeFormatter
{
    public static string TimeToString(TimeSpan time, int precision)
    {
        return TimeToString(time.TotalSeconds, precision);
    }

    public static string TimeToString(double time, int precision = 0)
    {
        if (time < 0 || double.IsNaN(time))
        {
            time = 0;
        }
        if (time < 60)
        {
            return time.ToString("F" + Math.Max(0, precision), CultureInfo.InvariantCulture) + "s";
        }
        var span = TimeSpan.FromSeconds(Math.Floor(time));
        if (span.TotalDays >= 1)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}d {1}h", (int)span.TotalDays, span.Hours);
        }
        if (span.TotalHours >= 1)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}h {1:00}m", span.Hours, span.Minutes);
        }
        return string.Format(CultureInfo.InvariantCulture, "{0}m {1:00}s", span.Minutes, span.Seconds);
    }
}

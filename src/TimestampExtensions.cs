using System;

/// <summary>
/// Lets a Unix timestamp in seconds turn into its UTC time directly.
/// </summary>
public static class TimestampExtensions
{
    public static DateTime ToDateTime(this double timestamp)
    {
        return DKCTime.ToDateTime(timestamp);
    }
}

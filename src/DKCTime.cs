using System;

/// <summary>
/// The game's clock: UTC now, moved by the offset to the server's time once that has been synced,
/// and conversions between times and Unix timestamps in seconds.
/// </summary>
public static class DKCTime
{
    public const double SECONDS_PER_DAY = 86400;

    public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static TimeSpan s_serverOffset;
    private static bool s_serverTimeSynced;

    public static DateTime UtcNow
    {
        get { return DateTime.UtcNow + s_serverOffset; }
    }

    public static double UtcNowTimestamp
    {
        get { return ToTimestamp(UtcNow); }
    }

    /// <summary>
    /// Takes the server's time; from then on UtcNow follows it.
    /// </summary>
    public static void SyncServerTime(DateTime serverUtc)
    {
        s_serverOffset = serverUtc - DateTime.UtcNow;
        s_serverTimeSynced = true;
    }

    public static bool ShouldTrustServerTime()
    {
        return s_serverTimeSynced;
    }

    public static DateTime GetCurrentServerTime()
    {
        return UtcNow;
    }

    public static double ToTimestamp(DateTime time)
    {
        if (time == DateTime.MinValue)
        {
            return 0;
        }
        return (time.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }

    public static DateTime ToDateTime(double timestamp)
    {
        return UnixEpoch.AddSeconds(timestamp);
    }
}

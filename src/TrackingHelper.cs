using System.Collections.Generic;
using System.Text;
using MelriLor.Analytics;
using MelriLor.Core;
using UnityEngine;

/// <summary>
/// What Tracking adds to its events and keeps between them, in TrackingStorage: the player's ids,
/// the raid type, the overall counters (sessions, active days, raid starts and ends, purchases),
/// the play time, and the highest progress value sent of each type.
/// </summary>
public static class TrackingHelper
{
    private const string ProgressKeyPrefix = "pg:";

    private static readonly TrackingStorage.OverallValue[] s_overallCounts =
    {
        TrackingStorage.OverallValue.Sessions,
        TrackingStorage.OverallValue.ActiveDays,
        TrackingStorage.OverallValue.LevelStarts,
        TrackingStorage.OverallValue.LevelEnds,
        TrackingStorage.OverallValue.PurchaseCount,
    };

    public static void AddUserId(AnalyticEvent analyticEvent)
    {
        analyticEvent.Add("UserID", AppServer.PCubedLoginRequest.LoadPCubedId());
    }

    /// <summary>
    /// Added only when the device gives an advertising identifier and allows tracking.
    /// </summary>
    public static void AddAdvertisingID(AnalyticEvent analyticEvent)
    {
        UnityEngine.Application.RequestAdvertisingIdentifierAsync((advertisingId, trackingEnabled, error) =>
        {
            if (trackingEnabled && !string.IsNullOrEmpty(advertisingId))
            {
                analyticEvent.AddString("AdvertisingID", advertisingId);
            }
        });
    }

    /// <summary>
    /// Writes the event's name and attributes to the log.
    /// </summary>
    public static void LogEvent(AnalyticEvent analyticEvent)
    {
        var builder = new StringBuilder("Analytics event ").Append(analyticEvent.Name);
        foreach (KeyValuePair<string, System.IConvertible> attribute in analyticEvent.Attributes)
        {
            builder.Append(' ').Append(attribute.Key).Append('=').Append(attribute.Value);
        }
        DKCLog.Log("{0}", builder.ToString());
    }

    public static void AddRaidType(AnalyticEvent analyticEvent, Raid raid)
    {
        analyticEvent.AddString("RaidType", raid.IsPvP() ? "PvP" : "Audit");
    }

    /// <summary>
    /// Counts a raid start in the raid's environment and overall.
    /// </summary>
    public static void IncrementOvRaidStartsThisEnvironment(Raid raid)
    {
        string environment = raid.Environment.Index.ToString();
        TrackingStorage.SetInt(TrackingStorage.OverallValue.RaidStartsThisEnvironment, environment, GetOvRaidStartsThisEnvironment(raid) + 1);
        IncrementCounter(TrackingStorage.OverallValue.LevelStarts);
    }

    public static int GetOvRaidStartsThisEnvironment(Raid raid)
    {
        return TrackingStorage.GetInt(TrackingStorage.OverallValue.RaidStartsThisEnvironment, raid.Environment.Index.ToString());
    }

    public static void ResetOvRaidStartsAllEnvironments()
    {
        int environments = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().MaxGeneratorGroups;
        for (int i = 0; i < environments; i++)
        {
            TrackingStorage.SetInt(TrackingStorage.OverallValue.RaidStartsThisEnvironment, i.ToString(), 0);
        }
    }

    public static void IncrementCounter(TrackingStorage.OverallValue type)
    {
        TrackingStorage.SetInt(type, TrackingStorage.GetInt(type) + 1);
    }

    /// <summary>
    /// Adds the overall counters, the purchase total and its currency, and the play time when asked.
    /// </summary>
    public static void AddOveralls(AnalyticEvent analyticEvent, bool addPlayTime)
    {
        for (int i = 0; i < s_overallCounts.Length; i++)
        {
            analyticEvent.AddInt("Ov" + s_overallCounts[i], TrackingStorage.GetInt(s_overallCounts[i]));
        }
        analyticEvent.AddFloat("OvPurchaseAmount", TrackingStorage.GetFloat(TrackingStorage.OverallValue.PurchaseAmount));
        string currency = TrackingStorage.GetString(TrackingStorage.OverallValue.PurchaseCurrency);
        if (!string.IsNullOrEmpty(currency))
        {
            analyticEvent.AddString("OvPurchaseCurrency", currency);
        }
        if (addPlayTime)
        {
            AddPlayTime(analyticEvent);
        }
    }

    /// <summary>
    /// Minutes played: the ended sessions' and the current one's.
    /// </summary>
    public static void AddPlayTime(AnalyticEvent analyticEvent)
    {
        float sessionMinutes = (float)(Singleton<SessionTracking>.Instance.SecondsSinceSessionStart / 60);
        analyticEvent.AddFloat("Playtime", TrackingStorage.GetFloat(TrackingStorage.OverallValue.Playtime) + sessionMinutes);
    }

    public static void IncrementPurchaseCount()
    {
        IncrementCounter(TrackingStorage.OverallValue.PurchaseCount);
    }

    public static void IncrementPurchaseAmount(float amount)
    {
        TrackingStorage.SetFloat(TrackingStorage.OverallValue.PurchaseAmount, TrackingStorage.GetFloat(TrackingStorage.OverallValue.PurchaseAmount) + amount);
    }

    public static void SetPurchaseCurrency(string currency)
    {
        TrackingStorage.SetString(TrackingStorage.OverallValue.PurchaseCurrency, currency);
    }

    /// <summary>
    /// True when the value is not above the highest one sent of its type. Mission and relic values
    /// count per item, so repeats of those are always sent.
    /// </summary>
    public static bool IsRepeatProgressEventAndThisMatters(Tracking.ProgressionType type, int value)
    {
        if (type == Tracking.ProgressionType.Missions || type == Tracking.ProgressionType.Relics)
        {
            return false;
        }
        return value <= TrackingStorage.GetInt(GetProgressKey(type), -1);
    }

    /// <summary>
    /// The item's id, or the type's name when there is none.
    /// </summary>
    public static string GetValidProgressSubType(Tracking.ProgressionType type, string progressId, int value)
    {
        return string.IsNullOrEmpty(progressId) ? type.ToString() : progressId;
    }

    public static void StoreProgressEvent(Tracking.ProgressionType type, int value)
    {
        TrackingStorage.SetInt(GetProgressKey(type), Mathf.Max(value, TrackingStorage.GetInt(GetProgressKey(type), -1)));
    }

    private static string GetProgressKey(Tracking.ProgressionType type)
    {
        switch (type)
        {
            case Tracking.ProgressionType.Rooms:
                return TrackingStorage.ROOM_PROGRESS_KEY;
            case Tracking.ProgressionType.Environments:
                return TrackingStorage.ENVIRONMENT_PROGRESS_KEY;
            default:
                return ProgressKeyPrefix + (int)type;
        }
    }
}

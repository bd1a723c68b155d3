using MelriLor.Analytics;

/// <summary>
/// Call-to-action analytics: an impression when an offer is put before the player and a
/// conversion when the player takes it up, with the offer's name and category.
/// </summary>
public static class CTAAnalyticGenerator
{
    public enum CountType
    {
        Impression,
        Conversion
    }

    public enum CTACategory
    {
        IAP,
        Courier,
        LimitedTimeOffer
    }

    /// <summary>Sends a CTA event; the sub-category is left out when there is none.</summary>
    public static void GenerateCTAAnalyticEvent(string impressionName, CountType countType, CTACategory category, string subCategory)
    {
        Analytics.Send(CreateEvent(impressionName, countType, category, subCategory));
    }

    /// <summary>The IVI courier's offer: a video for a spell.</summary>
    public static void SendCourierEvent(CountType countType)
    {
        GenerateCTAAnalyticEvent("CourierIVI", countType, CTACategory.Courier, null);
    }

    /// <summary>A limited-time offer's step (action, e.g. "Purchase Complete"), reached from previousUI.</summary>
    public static void SendLimitedTimeOfferEvent(string previousUI, string impressionName, string action, CountType countType)
    {
        var analyticEvent = CreateEvent(impressionName, countType, CTACategory.LimitedTimeOffer, action);
        analyticEvent.Add("PreviousUI", previousUI);
        Analytics.Send(analyticEvent);
    }

    private static AnalyticEvent CreateEvent(string impressionName, CountType countType, CTACategory category, string subCategory)
    {
        var analyticEvent = Analytics.Event("CTA");
        analyticEvent.Add("ImpressionName", impressionName);
        analyticEvent.Add("CountType", countType.ToString());
        analyticEvent.Add("Category", category.ToString());
        if (!string.IsNullOrEmpty(subCategory))
        {
            analyticEvent.Add("SubCategory", subCategory);
        }
        return analyticEvent;
    }
}

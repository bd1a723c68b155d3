// Stand-in for the AppsFlyer SDK: the events and receipts it is given go to the log.
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer
{
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        UnityEngine.Debug.Log("AppsFlyer event " + eventName + " {" + string.Join(", ", eventValues.Select(pair => pair.Key + "=" + pair.Value)) + "}");
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> additionalParameters)
    {
        UnityEngine.Debug.Log("AppsFlyer validateReceipt " + price + " " + currency + ": " + purchaseData);
    }
}

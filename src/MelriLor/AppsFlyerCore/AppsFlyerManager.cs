/*
 * Receives results from the attribution SDK as a component on a GameObject. Each method takes the
 * reported payload as one string and writes it to the log unparsed, behind a fixed prefix so these
 * lines can be found together. Failures are logged as errors and the rest as info. Nothing is
 * stored or acted on.
 */
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.AppsFlyerCore
{
    /// <summary>
    /// Receives what AppsFlyer reports back (attribution, conversion data, receipt validation, in-app
    /// billing) through AppsFlyerMelriLorCallbacks, and logs it.
    /// </summary>
    public class AppsFlyerManager : MonoBehaviour
    {
        public void NotifyReceivedConversionData(string conversionData)
        {
            // The payload is passed as a format argument, not as the format text, so braces inside
            // JSON data can't break the formatting.
            Log.Info("AppsFlyer | Conversion data: {0}", conversionData);
        }

        public void NotifyReceivedConversionDataWithError(string error)
        {
            Log.Error("AppsFlyer | Conversion data error: {0}", error);
        }

        public void NotifyFinishedValidateReceipt(string validateResult)
        {
            Log.Info("AppsFlyer | Receipt validated: {0}", validateResult);
        }

        public void NotifyFinishedValidateReceiptWithError(string error)
        {
            Log.Error("AppsFlyer | Receipt validation error: {0}", error);
        }

        public void NotifyAppOpenedAttribution(string attributionData)
        {
            Log.Info("AppsFlyer | App opened attribution: {0}", attributionData);
        }

        public void NotifyAppOpenedAttributionFailure(string error)
        {
            Log.Error("AppsFlyer | App opened attribution error: {0}", error);
        }

        public void NotifyInAppBillingSuccess()
        {
            Log.Info("AppsFlyer | In-app billing validated");
        }

        public void NotifyInAppBillingFailure(string error)
        {
            Log.Error("AppsFlyer | In-app billing error: {0}", error);
        }
    }
}

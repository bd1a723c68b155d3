/*
 * Receives AppsFlyer callbacks, one public method per callback, and passes each payload unchanged
 * to the matching notify method on the AppsFlyerManager singleton. Every callback except billing
 * success carries a single string. No parsing or state is kept here.
 */
using MelriLor.Core;
using UnityEngine;


namespace MelriLor.AppsFlyerCore
{
    public class AppsFlyerMelriLorCallbacks : MonoBehaviour
    {
        public void didReceiveConversionData(string conversionData)
        {
            // The manager is looked up through Singleton at each call rather than cached.
            Singleton<AppsFlyerManager>.Instance.NotifyReceivedConversionData(conversionData);
        }
        public void didReceiveConversionDataWithError(string error)
        {
            Singleton<AppsFlyerManager>.Instance.NotifyReceivedConversionDataWithError(error);
        }
        public void didFinishValidateReceipt(string validateResult)
        {
            Singleton<AppsFlyerManager>.Instance.NotifyFinishedValidateReceipt(validateResult);
        }
        public void didFinishValidateReceiptWithError(string error)
        {
            Singleton<AppsFlyerManager>.Instance.NotifyFinishedValidateReceiptWithError(error);
        }
        /// <summary>
        /// The string is handed on as the app open attribution payload, whatever the parameter name
        /// says.
        /// </summary>
        public void onAppOpenAttribution(string validateResult)
        {
            Singleton<AppsFlyerManager>.Instance.NotifyAppOpenedAttribution(validateResult);
        }
        public void onAppOpenAttributionFailure(string error)
        {
            Singleton<AppsFlyerManager>.Instance.NotifyAppOpenedAttributionFailure(error);
        }
        /// <summary>
        /// The only callback with no payload, so nothing is forwarded but the notification itself.
        /// </summary>
        public void onInAppBillingSuccess()
        {
            Singleton<AppsFlyerManager>.Instance.NotifyInAppBillingSuccess();
        }
        public void onInAppBillingFailure(string error)
        {
            Singleton<AppsFlyerManager>.Instance.NotifyInAppBillingFailure(error);
        }
    }
}

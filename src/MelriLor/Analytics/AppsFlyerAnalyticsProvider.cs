/*
 * Forwards analytics events and purchases to AppsFlyer. An event goes out as a rich event when its
 * name is in the configured track list or when the optional app event handler asks for it, and
 * each attribute value is turned into a string first. A purchase goes to receipt validation with
 * the configured public key only when its transaction data holds string Signature and PurchaseData
 * entries. Session pause and resume do nothing here.
 */
using System.Collections.Generic;
using MelriLor.AppsFlyerCore;
using UnityEngine;
using MelriLor.Core;

namespace MelriLor.Analytics
{
    public class AppsFlyerAnalyticsProvider : AnalyticsProvider
    {
        [SerializeField]
        string[] m_eventsToTrack;

        [SerializeField]
        string m_googleIABPublicKey;

        [SerializeField]
        AppsFlyerAppEventHandler m_appEventHandler;

        /// <summary>
        /// Built once from m_eventsToTrack on the first Send; after that it is never rebuilt, so
        /// later changes to the array are not seen.
        /// </summary>
        HashSet<string> m_optimisedEventsToTrack;
        
        public override void ResumeSession() { }
        public override void PauseSession() { }

        public override void Send(AnalyticEvent analyticEvent)
        {
            InitEventsIfNecessary();

            bool shouldSend = false;
            shouldSend |= m_optimisedEventsToTrack.Contains(analyticEvent.Name);

            if (m_appEventHandler != null)
            {
                bool handlerShouldSend;
                // The handler may return a replacement event, and its answer is ORed with the list
                // check, so it can add events but cannot stop a listed one.
                analyticEvent = m_appEventHandler.ProcessAppEvent(analyticEvent, out handlerShouldSend);
                shouldSend |= handlerShouldSend;
            }

            if (!shouldSend)
            {
                return;
            }

            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            foreach (var kvp in analyticEvent.Attributes)
            {
                eventValues[kvp.Key] = kvp.Value.ToString();
            }

            AppsFlyer.trackRichEvent(analyticEvent.Name, eventValues);
        }

        public override void MonetisationEvent(string type, float price, string currency_code, string formatted_price, int quantity, Dictionary<string, object> transactionData)
        {
            object signatureVal;
            object purchaseData;
            // If either key is missing or not a string, the purchase is not reported to AppsFlyer
            // at all.
            if (transactionData != null && transactionData.TryGetValue("Signature", out signatureVal) && signatureVal is string &&
                transactionData.TryGetValue("PurchaseData", out purchaseData) && purchaseData is string)
            {
                AppsFlyer.validateReceipt(m_googleIABPublicKey, purchaseData as string, signatureVal as string, price.ToString(), currency_code, null);
            }
        }

        void InitEventsIfNecessary()
        {
            if (m_optimisedEventsToTrack == null)
            {
                m_optimisedEventsToTrack = new HashSet<string>(m_eventsToTrack);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.Analytics
{
    /// <summary>
    /// Singleton holding the list of providers every static call fans out to; each static method
    /// goes through Instance, so one must exist before any call.
    /// </summary>
    public class Analytics : Singleton<Analytics>
    {
        public List<AnalyticsProvider> Providers = new List<AnalyticsProvider>();

        /// <summary>
        /// Always reports zero; no events are counted here.
        /// </summary>
        public int EventCountPastHour => 0;

        void Awake()
        {
        }

        void Start()
        {
        }

        /// <summary>
        /// Gaining focus resumes every provider's session and losing it pauses them, so providers
        /// see app backgrounding as a session break.
        /// </summary>
        void OnApplicationFocus(bool focus)
        {
            if (focus)
            {
                ResumeSession();
            }
            else
            {
                PauseSession();
            }
        }

        /// <summary>
        /// Unlike Send, an exception from one provider here stops the loop and later providers are
        /// not resumed.
        /// </summary>
        public static void ResumeSession()
        {
            for (int iProvider = 0; iProvider < Instance.Providers.Count; iProvider++)
            {
                // Get the next provider
                AnalyticsProvider provider = Instance.Providers[iProvider];

                // Get the provider to resume its session
                provider.ResumeSession();
            }
        }

        public static void PauseSession()
        {
            for (int iProvider = 0; iProvider < Instance.Providers.Count; iProvider++)
            {
                // Get the next provider
                AnalyticsProvider provider = Instance.Providers[iProvider];

                // Get the provider to pause its session
                provider.PauseSession();
            }
        }
        
        /// <summary>
        /// Builds the event but does not send it; the caller passes the result to Send.
        /// </summary>
        public static AnalyticEvent UserInfoEvent()
        {
            return Event("User Info")
                .Add("Platform", Parameters.OS)
                .Add("OS", Parameters.OsVersion)
                .Add("Version", Parameters.AppVersion)
                .Add("VersionCode", Parameters.AppVersionCode)
                .Add("Language", Parameters.Language)
                .Add("Locale", Parameters.Locale)
                .Add("Device", Parameters.DeviceName)
                .Add("DeviceType", Parameters.DeviceType)
                .Add("Carrier", Parameters.Carrier)
                .Add("UDID", Parameters.UDID);
        }

        /// <summary>
        /// Notifies every provider of the purchase straight away, then returns a fuller event the
        /// caller must Send itself; a null or empty product_id sends nothing and returns null.
        /// </summary>
        public static AnalyticEvent ProductPurchasedEvent(string product_id, string category, float price, string localised_price, string currency_code, bool verified, string receipt, string lteId, string pricingType, string subscription_type, Dictionary<string, object> transactionData = null)
        {
            if (!String.IsNullOrEmpty(product_id))
            {
                // Send event to all providers that they can handle this event directly
                for (int iProvider = 0; iProvider < Instance.Providers.Count; iProvider++)
                {
                    // Get the next provider
                    AnalyticsProvider provider = Instance.Providers[iProvider];

                    // Get the provider to handle the event, catch any exceptions thrown
                    try
                    {
                        // Quantity is always 1 here, matching the fixed "Amount" of 1 on the
                        // returned event.
                        provider.MonetisationEvent(product_id, price, currency_code, localised_price, 1, transactionData);
                    }
                    catch (Exception)
                    {
                        // One provider failing is logged and skipped so the rest still get the
                        // purchase.
                        Log.Error("Analytics | Could not send MonetisationEvent with provider");
                    }
                }


                string transactionId = null;
                
                // Get transaction ID if we have it
                object transactionIdObj = null;
                if (transactionData != null)
                {
                    // The value is kept only if it is a string; any other type, or no entry,
                    // leaves the transaction ID empty.
                    transactionData.TryGetValue("TransactionId", out transactionIdObj);
                }
                transactionId = transactionIdObj as string;

                // Create purchase complete event
                var analyticEvent = Event("Real Purchase Success")
                   .Add("Type", product_id)
                   .Add("Category", category)
                   .Add("Amount", 1)
                   .Add("Price", price)
                   .Add("CurrencyCode", currency_code)
                   .Add("LocalisedPrice", localised_price)
                   .Add("Receipt", receipt)
                   .Add("SubscriptionType", subscription_type != null ? subscription_type : "0")
                   .Add("TransactionId", transactionId != null ? transactionId : "")
                   .Add("Verified Status", verified ? "True" : "False");

                // LTEID and PreviousUI are added only when given, so these attributes may be
                // absent.
                if (!String.IsNullOrEmpty(lteId))
                {
                    analyticEvent.Add("LTEID", lteId);
                }

                if (!String.IsNullOrEmpty(pricingType))
                {
                    analyticEvent.Add("PreviousUI", pricingType);
                }

                return analyticEvent;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Non-action event that is used to perform chainable Add calls and provide
        /// an instance to be sent to all providers
        /// </summary>
        /// <param name="name">Name of event</param>
        /// <returns>Instance of new AnalyticEvent</returns>
        public static AnalyticEvent Event(string name)
        {
            return new AnalyticEvent(name);
        }

        /// <summary>
        /// Sends AnalyticEvent to all providers for them to handle/track
        /// </summary>
        /// <param name="analyticEvent">Analytic event.</param>
        public static void Send(AnalyticEvent analyticEvent)
        {
            // Send event to all providers for them to handle/track
            for (int iProvider = 0; iProvider < Instance.Providers.Count; iProvider++)
            {
                // Get the next provider
                AnalyticsProvider provider = Instance.Providers[iProvider];

                // Get the provider to handle the event, catch any exceptions thrown
                try
                {
                    // Each provider is wrapped on its own so one throwing does not stop delivery
                    // to the others.
                    provider.Send(analyticEvent);
                }
                catch (Exception e)
                {
                    Log.Error($"Analytics | Could not send event '{analyticEvent}' with provider '{provider}': \"{e}\"");
                }
            }
        }
    }
}

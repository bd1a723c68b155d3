using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.Analytics
{
    /// <summary>
    /// Base for pluggable services; being a ScriptableObject, each can be created as an asset and
    /// put in Analytics.Providers.
    /// </summary>
    public abstract class AnalyticsProvider : ScriptableObject
    {
        /// <summary>
        /// Notify the provider that they should resume the session
        /// </summary>
        public abstract void ResumeSession();

        /// <summary>
        /// Notify the provider that they should pause the session
        /// </summary>
        public abstract void PauseSession();

        /// <summary>
        /// Notify the provider to send this event
        /// </summary>
        /// <param name="analyticEvent">Analytic event.</param>
        public abstract void Send(AnalyticEvent analyticEvent);

        /// <summary>
        /// Notify the provider of a monetisation event (purchase)
        /// </summary>
        /// <param name="type">Product/item Id</param>
        /// <param name="price">Price.</param>
        /// <param name="currency_code">Currency code.</param>
        /// <param name="formatted_price">Formatted price.</param>
        /// <param name="quantity">Quantity.</param>
        /// <param name="transactionData">Transaction data.</param>
        public abstract void MonetisationEvent(string type, float price, string currency_code, string formatted_price, int quantity, Dictionary<string, object> transactionData);

        /// <summary>
        /// The optional hooks below do nothing unless a provider overrides them.
        /// </summary>
        public virtual void SetUserID(string userId)
        {
        }

        public virtual void BeginExperiment(string experimentName)
        {
        }

        public virtual void EndExperiment()
        {
        }

        public virtual void StartTimer(string timerName)
        {
        }

        public virtual void StopAllTimers()
        {
        }
    }
}

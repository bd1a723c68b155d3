using System;
using UnityEngine;

/// <summary>
/// The analytics funnels: each has an ID (the event is "funnel." + ID) and the furthest step the
/// player has reached, kept in TrackingStorage so a step is reported once. Version goes with every
/// funnel event.
/// </summary>
public class FunnelData : ScriptableObject
{
    public enum FunnelType
    {
        Level,
        Monsters,
        Traps,
        Spellcards,
        IVI,
        Monetization,
        FirstTimeOffer,
        Subscription,
        MonthlyCard,
        LTEAcquire,
        LTEFOMO,
        RateGame,
        EnableNotifications,
        Social
    }

    [Serializable]
    public class FunnelDefinition
    {
        public FunnelType Type;
        public string ID;

        /// <summary>
        /// -1 until the funnel's first step is reported.
        /// </summary>
        public int CurrentFunnelIndex
        {
            get { return TrackingStorage.GetInt("funnel:" + ID, -1); }
            set { TrackingStorage.SetInt("funnel:" + ID, value); }
        }
    }

    public int Version;
    public FunnelDefinition[] FunnelDefinitions = new FunnelDefinition[0];

    /// <summary>
    /// Null for a type with no definition.
    /// </summary>
    public FunnelDefinition GetFunnelDefinition(FunnelType type)
    {
        return Array.Find(FunnelDefinitions, definition => definition.Type == type);
    }
}

/*
 * Computes and pays out the prestige reward. GetCurrentPrestigeReward sums four floored parts,
 * from unlocked rooms, total room levels, audit raids won and PVP raids won, each shaped by the
 * balancing values loaded in LoadData. It then applies a global multiplier from
 * CharacterEffectManager. Prestige pays that total into the prestige currency wallet, sets soft
 * currency back to its default, notifies generators, raises the data callback and then the visual
 * callback, informs mission tracking, and saves. The two GetLast methods report how much the most
 * recent win of each raid type added.
 */
using MelriLor.Core.Analytics;
using System;
using UnityEngine;
using Clicker.Core;

/// <summary>
/// Handles prestige related data.
/// </summary>
public class PrestigeManager : MonoBehaviour, IDataLoadable
{
    /// <summary>
    /// State of PrestigeManager whether or not it should continually flag that the player can prestige.
    /// Should only be used for testing purposes as it disables normal prestige requirements.
    /// </summary>
    public bool DEBUG_AlwaysAllowPrestige
    {
        get { return m_alwaysAllowPrestige; }
        set
        {
            m_alwaysAllowPrestige = value;
            // The setter also stores the flag in key-value storage; the getter reads only the
            // field.
            MelriLor.Core.Storage.KeyValueStorage.SetValue("PrestigeManager.AlwaysAllowPrestige", m_alwaysAllowPrestige);
        }
    }

    public Action OnPrestigeDataPass;
    public Action OnPrestigeVisualPass;

    private bool m_alwaysAllowPrestige;

    [SerializeField] private PrestigeVisualDatabase m_visualDatabase;
    [SerializeField] private PrestigeSequenceLoader m_sequenceLoader;

    //Anywhere this total is used, the sum is calculated and rounded down.
    //n real = (n * (n + 1) / 2) * n (where n is total rooms or total stars or total challenges won)

    // Balancing Values
    private PrestigeDataDefinition m_balancing;

    public PrestigeVisualDatabase VisualDatabase
    {
        get { return m_visualDatabase; }
    }

    void Awake()
    {
        // Subscribed in Awake, so every visual pass after Awake also loads the prestige sequence.
        OnPrestigeVisualPass += () => m_sequenceLoader.Load();
    }

    public void LoadData(IDataLoader loader)
    {
        var database = loader.Load<PrestigeDatabase>("Data/PrestigeDatabase");
        // Only the first definition in the database is used as balancing data.
        m_balancing = database[0];
    }

    public void Prestige()
	{
        EconomyWallet wallet = Profile.Instance.GetWallet(Currency.PrestigeCurrency);
        // The reward is read before the soft currency reset and before any callback runs, so it
        // reflects the counts as they stand when Prestige is called.
        PrestigeReward reward = GetCurrentPrestigeReward();
        wallet.Add(reward.Total, EconomyTracking.Context.Prestige_Event);
        // Soft currency wallet reset
        Profile.Instance.GetWallet(Currency.SoftCurrency).Set(Profile.DefaultSoftCurrency);

        SingletonInstance<CurrencyGeneratorManager>.Instance.OnPrestige();

        if (OnPrestigeDataPass != null)
            OnPrestigeDataPass();

        if (OnPrestigeVisualPass != null)
            OnPrestigeVisualPass();

        ManagerCollection.Get<MissionManager>().Tracker.OnPrestiged();
        // SaveAll followed by ProcessSaveQueueNow writes the prestige state straight away instead
        // of leaving it to the save queue.
        Profile.Instance.SaveAll();
        Profile.Instance.ProcessSaveQueueNow();
    }

    // ===========================================
    //               Getters
    // ===========================================
    public PrestigeReward GetCurrentPrestigeReward()
    {
        RaidManager raidManager = ManagerCollection.Get<RaidManager>();

        // Each part is floored on its own before summing, so fractions from different parts never
        // add up to an extra point.
        double prestigeFromRooms = Math.Floor(PrestigeEarnedByUnlockingRooms());
        double prestigeFromUpgrades = Math.Floor(PrestigeEarnedByUpgradingRooms());

        int wonRaidCount = raidManager.AuditRaidsWonThisPrestige;
        double prestigeFromRaids = Math.Floor(PrestigeEarnedByRaids(wonRaidCount));

        int wonPVPRaidCount = raidManager.PVPRaidsWonThisPrestige;
        double prestigeFromPVPRaids = Math.Floor(PrestigeEarnedByPVPRaids(wonPVPRaidCount));

        double totalPrestigeWithoutModifiers = prestigeFromRooms + prestigeFromUpgrades + prestigeFromRaids + prestigeFromPVPRaids;
        double globalDungeonDollarsMultiplier =
            ManagerCollection.Get<CharacterEffectManager>().GlobalDungeonDollarsPrestigeMultiplier();

        // Example: parts summing to 40 with a multiplier of 1.5 give a floored total of 60, and
        // SpellBonus is 60 - 40 = 20.
        double totalPrestige = Math.Floor(totalPrestigeWithoutModifiers * globalDungeonDollarsMultiplier);
        double spellBonus = totalPrestige - totalPrestigeWithoutModifiers;

        PrestigeReward prestigeReward = new PrestigeReward
        {
            Upgrades = prestigeFromRooms + prestigeFromUpgrades,
            Audits = prestigeFromRaids,
            Raids = prestigeFromPVPRaids,
            SpellBonus = spellBonus,
            Total = totalPrestige
        };

        return prestigeReward;
    }

    private double PrestigeEarnedByUnlockingRooms()
    {
        double unlockedRooms = ManagerCollection.Get<CurrencyGeneratorManager>().GeneratorsUnlocked;
        double unlockMultiplier = m_balancing.MultiplierPerRoom;

        return CalculateAmount(unlockedRooms, unlockMultiplier);
    }

    private double PrestigeEarnedByUpgradingRooms()
    {
        double totalUpgrades = ManagerCollection.Get<CurrencyGeneratorManager>().CalculateTotalRoomLevel();
        double upgradeMultiplier = m_balancing.MultiplierPerStar;

        return CalculateAmount(totalUpgrades, upgradeMultiplier);
    }

    private double PrestigeEarnedByRaids(int auditsWon)
    {
        double multiplier = m_balancing.MultiplierPerRaid;
        double raidBonus = m_balancing.BonusPerRaid;

        double globalDungeonDollarsBonusPerRaid =
            ManagerCollection.Get<CharacterEffectManager>().GlobalDungeonDollarsAddOn();

        // Audit wins earn the CalculateAmount curve, plus BonusPerRaid and the
        // CharacterEffectManager add-on for each win; both of those grow linearly with the count.
        return CalculateAmount(auditsWon, multiplier) + CalculateRaidBonus(auditsWon, raidBonus) + globalDungeonDollarsBonusPerRaid * auditsWon;
    }

    private double PrestigeEarnedByPVPRaids(int pvpsWon)
    {
        double multiplier = m_balancing.BasePVPMultiplier;
        double raidBonus = m_balancing.BonusPerPVPRaid;

        double globalDungeonDollarsBonusPerRaid =
            ManagerCollection.Get<CharacterEffectManager>().GlobalDungeonDollarsAddOn(isPVP: true);

        return CalculateAmount(pvpsWon, multiplier) + CalculateRaidBonus(pvpsWon, raidBonus) + globalDungeonDollarsBonusPerRaid * pvpsWon;
    }

    private double CalculateRaidBonus(double count, double muliplier)
    {
        return count * muliplier;
    }

    private double CalculateAmount(double count, double muliplier)
    {
        double baseMultiplier = m_balancing.BaseMultiplier;
        // count*(count+1)/2 is the triangular number, which is multiplied by count again. For
        // example, count 3, multiplier 2 and base 1 give 6 * 3 * 2 = 36. Nothing is rounded here;
        // callers floor the result.
        return count * (count + 1) / 2 * count * muliplier * baseMultiplier;
    }

    public double GetLastRaidPrestigeEarnAmount()
    {
        RaidManager raidManager = ManagerCollection.Get<RaidManager>();

        // PVP wins appear on both sides and cancel, so the difference is the audit part at the
        // current win count minus the audit part at one fewer. With multiplier and base 1 and no
        // bonuses, 2 wins give 6 and 1 win gives 1, a difference of 5. Rooms, upgrades and the
        // global multiplier are not included.
        double prestigeBeforeWin = Math.Floor(PrestigeEarnedByRaids(raidManager.AuditRaidsWonThisPrestige - 1)) + Math.Floor(PrestigeEarnedByPVPRaids(raidManager.PVPRaidsWonThisPrestige));
        double prestigeAfterWin = Math.Floor(PrestigeEarnedByRaids(raidManager.AuditRaidsWonThisPrestige)) + Math.Floor(PrestigeEarnedByPVPRaids(raidManager.PVPRaidsWonThisPrestige));

        var diff = prestigeAfterWin - prestigeBeforeWin;
        return Math.Floor(diff);
    }

    public double GetLastPVPRaidPrestigeEarnAmount()
    {
        RaidManager raidManager = ManagerCollection.Get<RaidManager>();

        // Mirror of the audit version: audit wins cancel, and PVP wins are compared against one
        // fewer.
        double prestigeBeforeWin = Math.Floor(PrestigeEarnedByRaids(raidManager.AuditRaidsWonThisPrestige)) + Math.Floor(PrestigeEarnedByPVPRaids(raidManager.PVPRaidsWonThisPrestige - 1));
        double prestigeAfterWin = Math.Floor(PrestigeEarnedByRaids(raidManager.AuditRaidsWonThisPrestige)) + Math.Floor(PrestigeEarnedByPVPRaids(raidManager.PVPRaidsWonThisPrestige));

        var diff = prestigeAfterWin - prestigeBeforeWin;
        return Math.Floor(diff);
    }
    
    /// <summary>
    /// Upgrades combines room unlocks and room levels, Audits holds audit raids, and Raids holds
    /// PVP raids; SpellBonus is Total minus the unmodified sum.
    /// </summary>
    public struct PrestigeReward
    {
        public double Upgrades;
        public double Audits;
        public double Raids;
        public double SpellBonus;
        public double Total;
    }
}

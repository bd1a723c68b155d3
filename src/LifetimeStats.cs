using System.Collections.Generic;
using Clicker.Core;
using MelriLor.Core.Storage;

/// <summary>
/// Counts kept over the player's whole time in the game and saved with the profile: time played,
/// time the clock was turned back, currency gained, raids, upgrades, prestiges and purchases, and
/// the highest places reached. They are saved with the rest of the profile (on pause and quit).
/// </summary>
public class LifetimeStats : SingletonInstance<LifetimeStats>, IProfileDelegate, IInitialised, IUpdatable
{
    private const string ProfileKey = "LifetimeStats";
    private const string MaxRoomUpgradesKey = "LifetimeStats.MaxRoomUpgrades";

    private readonly Dictionary<string, double> m_counts = new Dictionary<string, double>();
    private readonly Dictionary<CurrencyGeneratorRarity, uint> m_maxRoomUpgrades = new Dictionary<CurrencyGeneratorRarity, uint>();
    private readonly PurchaseStats m_purchaseStats = new PurchaseStats();

    /// <summary>
    /// Every purchase made, by product, option and price; saved under its own key.
    /// </summary>
    public PurchaseStats LifetimePurchaseStats { get { return m_purchaseStats; } }

    /// <summary>
    /// The most rooms seen at each rarity (or above) at once; every rarity has an entry.
    /// </summary>
    public Dictionary<CurrencyGeneratorRarity, uint> MaxRoomUpgrades { get { return m_maxRoomUpgrades; } }

    public double TotalSeconds { get { return Get("TotalSeconds"); } }
    public double TotalSecondsTravelledBackwards { get { return Get("TotalSecondsTravelledBackwards"); } }
    public double LifetimeSoftCurrency { get { return Get("Gained" + Currency.SoftCurrency); } }
    public double LifetimePremiumCurrency { get { return Get("Gained" + Currency.PremiumCurrency); } }
    public double LifetimePrestigeCurrency { get { return Get("Gained" + Currency.PrestigeCurrency); } }
    public double LifetimeRaidKeyCurrency { get { return Get("Gained" + Currency.RaidKeyCurrency); } }
    public int LifetimePurchases { get { return (int)Get("Purchases"); } }
    public int LifetimePrestiges { get { return (int)Get("Prestiges"); } }
    public int LifetimeRoomUpgrades { get { return (int)Get("RoomUpgrades"); } }
    public int LifetimeDefenderUpgrades { get { return (int)Get("DefenderUpgrades"); } }
    public int LifetimePVERaidsCompleted { get { return (int)Get("PVERaidsCompleted"); } }
    public int LifetimeActions { get { return (int)Get("Actions"); } }
    public int LifetimeIVICompletions { get { return (int)Get("IVICompletions"); } }
    public int TotalPVPRaidsWon { get { return (int)Get("PVPRaidsWon"); } }
    public int TotalAuditRaidsWon { get { return (int)Get("AuditRaidsWon"); } }
    public int HighestOwnedEnvironment { get { return (int)Get("HighestOwnedEnvironment"); } }
    public int HighestRoomIndex { get { return (int)Get("HighestRoomIndex"); } }
    public int LifetimeHighestOnlineTier { get { return (int)Get("HighestOnlineTier"); } }
    public int LifetimeHighestOnlineRank { get { return (int)Get("HighestOnlineRank"); } }

    /// <summary>
    /// Currency gained and rooms bought from now on (not what the profile loaded) are counted.
    /// </summary>
    public void Initialise()
    {
        var profile = ManagerCollection.Get<Profile>();
        m_purchaseStats.Initialise();
        profile.Register(m_purchaseStats);
        for (var currency = (Currency)0; currency < Currency.NumCurrencies; currency++)
        {
            string key = "Gained" + currency;
            profile.GetWallet(currency).OnCurrencyAdded += delta =>
            {
                if (delta > 0)
                {
                    Add(key, delta);
                }
            };
        }
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased += (generator, amount) =>
        {
            Add("RoomUpgrades", amount);
            m_counts["HighestOwnedEnvironment"] = System.Math.Max(HighestOwnedEnvironment, generator.List.Index);
            m_counts["HighestRoomIndex"] = System.Math.Max(HighestRoomIndex, generator.Index);
        };
    }

    /// <summary>
    /// The debug menu forgets the purchases counted.
    /// </summary>
    public void DEBUG_ClearPurchases()
    {
        m_counts.Remove("Purchases");
        ManagerCollection.Get<Profile>().QueueSave(this);
    }

    public void AddSecondsTravelledBackwards(double seconds)
    {
        Add("TotalSecondsTravelledBackwards", seconds);
    }

    public void OnPVPRaidComplete(bool won)
    {
        if (won)
        {
            Add("PVPRaidsWon", 1);
        }
    }

    public void UpdateTime(double deltaTime)
    {
        m_counts["TotalSeconds"] = TotalSeconds + deltaTime;
    }

    /// <summary>
    /// Time away is not time played.
    /// </summary>
    public void AddTime(double deltaTime)
    {
    }

    double Get(string key)
    {
        double value;
        return m_counts.TryGetValue(key, out value) ? value : 0;
    }

    void Add(string key, double amount)
    {
        m_counts[key] = Get(key) + amount;
    }

    public void SaveProfile()
    {
        var saved = KeyValueStorage.GrabDictionary(ProfileKey);
        saved.BulkClear();
        foreach (var count in m_counts)
        {
            saved.BulkSet(count.Key, count.Value);
        }
        saved.FinishBulk();

        var maxRoomUpgrades = KeyValueStorage.GrabDictionary(MaxRoomUpgradesKey);
        maxRoomUpgrades.BulkClear();
        foreach (var max in m_maxRoomUpgrades)
        {
            maxRoomUpgrades.BulkSet(max.Key.ToString(), (long)max.Value);
        }
        maxRoomUpgrades.FinishBulk();
    }

    public void LoadProfile()
    {
        m_counts.Clear();
        DictionaryValue saved;
        if (KeyValueStorage.TryGetKeyValue(ProfileKey, out saved))
        {
            foreach (var count in saved)
            {
                m_counts[count.Key] = count.Value;
            }
        }
        KeyValueStorage.TryGetKeyValue(MaxRoomUpgradesKey, out saved);
        for (var rarity = (CurrencyGeneratorRarity)0; rarity < CurrencyGeneratorRarity.Count; rarity++)
        {
            m_maxRoomUpgrades[rarity] = (uint)saved.SafeGet(rarity.ToString(), 0L);
        }
    }

    public void PostLoadProfile()
    {
    }
}

using System;

/// <summary>
/// Stars towards a PvP chest, tracked as raid keys. Opening the chest clears the stars and records
/// when the server lets the next chest unlock; while a chest is being opened the wallet remembers
/// the tier it is for, so an interrupted opening can be finished.
/// </summary>
public class StarWallet : EconomyWallet
{
    public const int NoTier = -1;

    private readonly Action m_changed;
    private DateTime m_unlockDate;
    private int m_anticipatingChestForTier = NoTier;

    public StarWallet(Action changed)
        : base(Currency.RaidKeyCurrency)
    {
        m_changed = changed;
        OnCurrencyAdded += delta => m_changed();
    }

    public DateTime UnlockDate
    {
        get { return m_unlockDate; }
    }

    /// <summary>
    /// The tier of the chest being opened, or -1 when none is awaited.
    /// </summary>
    public int AnticipatingChestForTier
    {
        get { return m_anticipatingChestForTier; }
        set
        {
            m_anticipatingChestForTier = value;
            m_changed();
        }
    }

    /// <summary>
    /// Empties the wallet; the next chest unlocks at unlockDate.
    /// </summary>
    public void Clear(DateTime unlockDate)
    {
        m_unlockDate = unlockDate;
        Set(0);
    }
}

using System;
using AppServer;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// PvP keys (the energy): stars won in raids earn keys up to a maximum per period. The period is
/// the server's energy timer, started when the player first matchmakes with none running; when it
/// ends, or is reset with gems, the count starts again. Reaching the maximum also earns a bonus,
/// collected once per period.
/// </summary>
public class EnergyManager : MonoBehaviour, IProfileDelegate
{
    private const string SaveKey = "EnergyManager";

    [SerializeField] private int m_maxKeys = 15;
    [SerializeField] private int m_keysBonus = 5;
    [SerializeField] private int m_cooldownSeconds = 14400;
    [SerializeField] private int m_refillCost = 50;

    private int m_keysEarned;
    private int m_keysViewed;
    private bool m_hasCollectedBonus;
    private double m_timerEndTimestamp;

    public event Action EnergyTimerExpired;
    public event Action KeysChanged;

    public int KeysEarned
    {
        get { return m_keysEarned; }
    }

    /// <summary>
    /// Keys still to be found this period.
    /// </summary>
    public int KeysRemaining
    {
        get { return Mathf.Max(0, m_maxKeys - m_keysEarned); }
    }

    /// <summary>
    /// The remaining count the player was last shown.
    /// </summary>
    public int KeysViewed
    {
        get { return m_keysViewed; }
        set
        {
            if (m_keysViewed != value)
            {
                m_keysViewed = value;
                Profile.Instance.QueueSave(this);
            }
        }
    }

    public int KeysBonus
    {
        get { return m_keysBonus; }
    }

    public bool HasEarnedMaxKeys
    {
        get { return m_keysEarned >= m_maxKeys; }
    }

    public bool HasCollectedBonus
    {
        get { return m_hasCollectedBonus; }
    }

    /// <summary>
    /// The length of a period, sent to the server when matchmaking.
    /// </summary>
    public int CooldownSeconds
    {
        get { return m_cooldownSeconds; }
    }

    /// <summary>
    /// Gems to end the running period early.
    /// </summary>
    public int RefillCost
    {
        get { return m_refillCost; }
    }

    /// <summary>
    /// Whole seconds left on the energy timer, 0 when none runs.
    /// </summary>
    public double TimeRemaining
    {
        get { return Math.Max(0.0, m_timerEndTimestamp - (long)DKCTime.UtcNowTimestamp); }
    }

    public bool IsTimerActive
    {
        get { return TimeRemaining > 0.0; }
    }

    public bool CanEarnMoreKeys()
    {
        return !HasEarnedMaxKeys;
    }

    public void AddKeys(int keys)
    {
        m_keysEarned = Mathf.Min(m_maxKeys, m_keysEarned + keys);
        Profile.Instance.QueueSave(this);
        KeysChanged?.Invoke();
    }

    public void MarkBonusAsCollected()
    {
        m_hasCollectedBonus = true;
        Profile.Instance.QueueSave(this);
    }

    /// <summary>
    /// With no timer running the reset is free.
    /// </summary>
    public bool CanAffordEnergyReset(Wallet wallet)
    {
        return !IsTimerActive || wallet.CanAfford(m_refillCost);
    }

    /// <summary>
    /// Pays for a reset the server has made and ends the period.
    /// </summary>
    public void PurchaseEnergyReset(Wallet wallet)
    {
        wallet.Spend(m_refillCost);
        EndTimer();
    }

    /// <summary>
    /// Takes the energy timer from a server reply that holds one: a later end starts or moves the
    /// period, an end already passed finishes the running one.
    /// </summary>
    public void ParseEnergyRequest(Request request)
    {
        EventService.ResetEnergyResult energy = EventService.ParseEnergyResetResult(request);
        if (energy.Timestamp <= 0)
        {
            return;
        }
        if (energy.Timestamp > DKCTime.UtcNowTimestamp)
        {
            m_timerEndTimestamp = energy.Timestamp;
            Profile.Instance.QueueSave(this);
        }
        else if (m_timerEndTimestamp > 0)
        {
            EndTimer();
        }
    }

    void Update()
    {
        if (m_timerEndTimestamp > 0 && !IsTimerActive)
        {
            EndTimer();
        }
    }

    void EndTimer()
    {
        m_timerEndTimestamp = 0;
        m_keysEarned = 0;
        m_hasCollectedBonus = false;
        Profile.Instance.QueueSave(this);
        KeysChanged?.Invoke();
        EnergyTimerExpired?.Invoke();
    }

    public void SaveProfile()
    {
        var record = KeyValueStorage.GrabDictionary(SaveKey);
        record.BulkClear();
        record.BulkSet("KeysEarned", m_keysEarned);
        record.BulkSet("KeysViewed", m_keysViewed);
        record.BulkSet("BonusCollected", m_hasCollectedBonus);
        record.BulkSet("TimerEnd", m_timerEndTimestamp);
        record.FinishBulk();
    }

    public void LoadProfile()
    {
        DictionaryValue record;
        if (KeyValueStorage.TryGetKeyValue(SaveKey, out record))
        {
            m_keysEarned = record.Get("KeysEarned", 0);
            m_keysViewed = record.Get("KeysViewed", 0);
            m_hasCollectedBonus = record.Get("BonusCollected", false);
            m_timerEndTimestamp = record.Get("TimerEnd", 0.0);
        }
    }

    public void PostLoadProfile()
    {
    }
}

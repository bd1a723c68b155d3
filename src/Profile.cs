/*
 * Keeps the registered IProfileDelegate objects and a queue of those waiting to save. It also owns
 * one EconomyWallet per currency, read lazily from KeyValueStorage under wallet: keys. Load must
 * run before any save. It reloads storage, drops cached wallets, then calls LoadProfile on every
 * delegate, and only after that PostLoadProfile, so post-load steps see every delegate loaded.
 * QueueSave only marks a delegate and LateUpdate drains the queue. Wallet changes alone are
 * written at most once per AutoSaveSeconds. Pause and quit queue everything and may write a
 * backup.
 */
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// The player's saved state: the wallets, and every IProfileDelegate that registers, saved
/// through KeyValueStorage when queued and loaded once at start.
/// </summary>
public class Profile : SingletonInstance<Profile>
{
    public const double DefaultSoftCurrency = 0;

    private const string WalletKeyPrefix = "wallet:";
    private const float AutoSaveSeconds = 10f;

    private readonly List<IProfileDelegate> m_delegates = new List<IProfileDelegate>();
    private readonly List<IProfileDelegate> m_saveQueue = new List<IProfileDelegate>();
    private readonly Dictionary<Currency, EconomyWallet> m_wallets = new Dictionary<Currency, EconomyWallet>();

    /// <summary>
    /// While false, queued saves wait; a forced ProcessSaveQueueNow still writes them.
    /// </summary>
    public bool IsEnabled { get; set; } = true;

    public bool IsLoaded { get; private set; }

    private bool m_walletsChanged;
    private float m_nextAutoSave;

    public void Register(IProfileDelegate profileDelegate)
    {
        // Registering twice keeps one entry, but once loaded every Register call loads the
        // delegate again at once.
        if (!m_delegates.Contains(profileDelegate))
        {
            m_delegates.Add(profileDelegate);
        }
        if (IsLoaded)
        {
            profileDelegate.LoadProfile();
            profileDelegate.PostLoadProfile();
        }
    }

    public void Deregister(IProfileDelegate profileDelegate)
    {
        m_delegates.Remove(profileDelegate);
        // Also drops any pending save for it, so that save is not run.
        m_saveQueue.Remove(profileDelegate);
    }

    public EconomyWallet GetWallet(Currency currency)
    {
        EconomyWallet wallet;
        if (!m_wallets.TryGetValue(currency, out wallet))
        {
            wallet = new EconomyWallet(currency);
            // A currency never stored starts at DefaultSoftCurrency for soft currency and at 0 for
            // the others. The listener only flags a change; the amount is read from the wallet
            // when saving.
            wallet.Set((double)KeyValueStorage.GetValue(WalletKeyPrefix + currency, currency == Currency.SoftCurrency ? DefaultSoftCurrency : 0));
            wallet.OnCurrencyAdded += delta => m_walletsChanged = true;
            m_wallets[currency] = wallet;
        }
        return wallet;
    }

    /// <summary>
    /// Reads the stored profile and hands it to every registered delegate.
    /// </summary>
    public void Load()
    {
        KeyValueStorage.Load();
        // Cached wallets are dropped so the next GetWallet reads the freshly loaded storage.
        m_wallets.Clear();
        // The copy lets a delegate register or deregister during its load without breaking the
        // loop.
        foreach (var profileDelegate in m_delegates.ToArray())
        {
            profileDelegate.LoadProfile();
        }
        // Set before PostLoadProfile runs, so a Register or a save inside PostLoadProfile already
        // finds the profile loaded.
        IsLoaded = true;
        foreach (var profileDelegate in m_delegates.ToArray())
        {
            profileDelegate.PostLoadProfile();
        }
    }

    public void QueueSave(IProfileDelegate profileDelegate)
    {
        if (!m_saveQueue.Contains(profileDelegate))
        {
            m_saveQueue.Add(profileDelegate);
        }
    }

    /// <summary>
    /// Queues every registered delegate.
    /// </summary>
    public void SaveAll()
    {
        foreach (var profileDelegate in m_delegates)
        {
            QueueSave(profileDelegate);
        }
    }

    /// <summary>
    /// Saves the queued delegates and writes the storage file; saveBackup also writes a full copy
    /// beside it when the remote settings keep backups.
    /// </summary>
    public void ProcessSaveQueueNow(bool force = false, bool saveBackup = false)
    {
        // Before Load nothing is written, even when forced.
        if (!IsLoaded || (!IsEnabled && !force))
        {
            return;
        }
        // The queue is copied and cleared first, so a delegate that queues itself again while
        // saving waits for the next pass.
        var queue = m_saveQueue.ToArray();
        m_saveQueue.Clear();
        foreach (var profileDelegate in queue)
        {
            profileDelegate.SaveProfile();
        }
        // Runs only after some wallet's OnCurrencyAdded fired, and then writes every cached
        // wallet, changed or not.
        if (m_walletsChanged)
        {
            m_walletsChanged = false;
            foreach (var wallet in m_wallets.Values)
            {
                KeyValueStorage.SetValue(WalletKeyPrefix + wallet.Currency, wallet.Value);
            }
        }
        KeyValueStorage.Flush();
        TrackingStorage.Flush();
        // Every save restarts the autosave timer, not just saves that wrote wallets.
        m_nextAutoSave = Time.time + AutoSaveSeconds;
        var remoteSettings = ManagerCollection.Get<RemoteSettingsManager>();
        if (saveBackup && remoteSettings != null && remoteSettings.RemoteSettings.Settings != null && remoteSettings.RemoteSettings.Settings.IsSavingProfileBackup)
        {
            KeyValueStorage.Instance.ExportToFile(KeyValueStorage.FilePath + ".bak");
        }
    }

    void LateUpdate()
    {
        // A queued delegate saves on the next LateUpdate. Changed wallets alone wait for
        // m_nextAutoSave, which starts at 0, so the first wallet change saves at once.
        if (m_saveQueue.Count > 0 || (m_walletsChanged && Time.time >= m_nextAutoSave))
        {
            ProcessSaveQueueNow();
        }
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            SaveAll();
            // Force is false, so while IsEnabled is false a pause writes nothing, not even the
            // backup.
            ProcessSaveQueueNow(false, true);
        }
    }

    void OnApplicationQuit()
    {
        SaveAll();
        ProcessSaveQueueNow(false, true);
    }
}

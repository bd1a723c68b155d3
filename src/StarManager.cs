/*
 * Owns two StarWallets, attack and defence, and persists them through Profile as one dictionary
 * under the StarManager key. Awake builds each wallet with a callback that queues this manager for
 * the next profile save. SaveProfile rewrites the dictionary in one bulk pass with three entries
 * per wallet, named by prefix: AttackStars, AttackUnlockDate, AttackTier and the same three for
 * Defense. LoadProfile reads them back and leaves both wallets untouched when no record is stored.
 */
using System;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// The player's PvP stars: attack stars won in raids and defence stars from raids defended, each
/// filling its chest; kept through Profile.
/// </summary>
public class StarManager : MonoBehaviour, IProfileDelegate
{
    private const string SaveKey = "StarManager";

    private StarWallet m_attackStarWallet;
    private StarWallet m_defenseStarWallet;

    public StarWallet AttackStarWallet
    {
        get { return m_attackStarWallet; }
    }

    public StarWallet DefenseStarWallet
    {
        get { return m_defenseStarWallet; }
    }

    void Awake()
    {
        m_attackStarWallet = new StarWallet(QueueSave);
        m_defenseStarWallet = new StarWallet(QueueSave);
    }

    void QueueSave()
    {
        Profile.Instance.QueueSave(this);
    }

    public void SaveProfile()
    {
        var record = KeyValueStorage.GrabDictionary(SaveKey);
        record.BulkClear();
        Save(record, "Attack", m_attackStarWallet);
        Save(record, "Defense", m_defenseStarWallet);
        record.FinishBulk();
    }

    static void Save(DictionaryValue record, string name, StarWallet wallet)
    {
        record.BulkSet(name + "Stars", wallet.Value);
        record.BulkSet(name + "UnlockDate", wallet.UnlockDate);
        record.BulkSet(name + "Tier", wallet.AnticipatingChestForTier);
    }

    public void LoadProfile()
    {
        DictionaryValue record;
        if (KeyValueStorage.TryGetKeyValue(SaveKey, out record))
        {
            Load(record, "Attack", m_attackStarWallet);
            Load(record, "Defense", m_defenseStarWallet);
        }
    }

    static void Load(DictionaryValue record, string name, StarWallet wallet)
    {
        // Missing entries fall back to the default DateTime, 0 stars and StarWallet.NoTier.
        wallet.Clear(record.Get(name + "UnlockDate", default(DateTime)));
        wallet.Set(record.Get(name + "Stars", 0.0));
        wallet.AnticipatingChestForTier = record.Get(name + "Tier", StarWallet.NoTier);
    }

    public void PostLoadProfile()
    {
    }
}

using System;
using UnityEngine;

/// <summary>
/// A row of the present table: which kind of courier it is, how likely it is to be picked, the
/// reward its box holds, and for an IVI courier the spell it offers.
/// </summary>
[Serializable]
public class PresentDefinition : DatabaseDefinition
{
    public enum Type
    {
        Basic,
        Ivi
    }

    [SerializeField] private string m_id;
    [SerializeField] private Type m_presentType;
    /// <summary>0 fits any slot; another value only that slot.</summary>
    [SerializeField] private int m_slot;
    [SerializeField] private float m_spawnWeight;
    [SerializeField] private string m_rewardID;
    [SerializeField] private string m_iviSpellID;

    public override string ID { get { return m_id; } }
    public Type PresentType { get { return m_presentType; } }
    public int Slot { get { return m_slot; } }
    public float SpawnWeight { get { return m_spawnWeight; } }
    public string RewardID { get { return m_rewardID; } }
    public string IVISpellID { get { return m_iviSpellID; } }
}

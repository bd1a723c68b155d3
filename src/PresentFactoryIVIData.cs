using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class manages dynamic IVI loot spells, using spell conditions to determine if they can spawn
/// </summary>
[System.Serializable]
public class PresentFactoryIVIData : ScriptableObject
{
    [SerializeField]
    private List<IVISpellCondition> m_conditions;

    public List<IVISpellCondition> Conditions { get { return m_conditions; } }
    /// <summary>The conditions for spells that are dynamic</summary>
    public enum Condition
    {
        /// <summary>
        /// A spell with this condition spawns only when the PvE raid area is available.
        /// </summary>
        AuditRaidsUnlocked,
        /// <summary>
        /// A spell with this condition spawns only when the PvP raid area is available.
        /// </summary>
        PVPUnlocked
    }

    [System.Serializable]
    public struct IVISpellCondition
    {
        /// <summary>
        /// Compared against a definition's IVISpellID; the first matching entry decides.
        /// </summary>
        public string SpellID;
        public Condition SpellCondition;
    };
}

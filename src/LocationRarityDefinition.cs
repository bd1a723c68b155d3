using Clicker.Core;
using UnityEngine;

/// <summary>
/// One row of LocationRarityDatabase: a rarity and the output multiplier of its trophy.
/// </summary>
[System.Serializable]
public class LocationRarityDefinition : DatabaseDefinition
{
    [SerializeField] private CurrencyGeneratorRarity m_rarity;
    [SerializeField] private double m_multiplier = 1.0;

    public override string ID { get { return m_rarity.ToString(); } }
    public double Multiplier { get { return m_multiplier; } }
}

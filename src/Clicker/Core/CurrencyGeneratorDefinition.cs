using UnityEngine;

namespace Clicker.Core
{
    /// <summary>
    /// One room of the generator table: the price of buying it (its first unit), the price of the
    /// first upgrade and how much dearer each further one is, and the soft currency each unit earns
    /// a second.
    /// </summary>
    [System.Serializable]
    public class CurrencyGeneratorDefinition : DatabaseDefinition
    {
        [SerializeField] private string m_id;
        [SerializeField] private double m_purchaseCost;
        [SerializeField] private double m_baseCost;
        [SerializeField] private double m_costGrowth = 1.0;
        [SerializeField] private double m_baseOutput;

        public override string ID { get { return m_id; } }
        public double PurchaseCost { get { return m_purchaseCost; } }
        public double BaseCost { get { return m_baseCost; } }
        public double CostGrowth { get { return m_costGrowth; } }
        public double BaseOutput { get { return m_baseOutput; } }
    }
}

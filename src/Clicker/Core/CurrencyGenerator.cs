using System;

namespace Clicker.Core
{
    /// <summary>
    /// One room: how many units of it are owned (its count), the level that count has reached, and
    /// the soft currency it earns a second while active.
    /// </summary>
    public class CurrencyGenerator
    {
        private readonly CurrencyGeneratorGroup m_list;
        private readonly int m_index;
        private readonly CurrencyGeneratorDefinition m_definition;
        private readonly CurrencyGeneratorDatabase m_database;
        private readonly MultiplierCollection m_valueMultipliers = new MultiplierCollection();
        private readonly MultiplierCollection m_speedMultipliers = new MultiplierCollection();

        private int m_count;
        private CurrencyGeneratorLevelDefinition m_currentLevel;

        /// <summary>
        /// Raised with the old and new count.
        /// </summary>
        public event Action<int, int> OnCountChanged;

        /// <summary>
        /// Raised with the old and new level when the count crosses into another level.
        /// </summary>
        public event Action<CurrencyGeneratorLevelDefinition, CurrencyGeneratorLevelDefinition> OnLevelChanged;

        public CurrencyGenerator(CurrencyGeneratorGroup list, int index, CurrencyGeneratorDefinition definition, CurrencyGeneratorDatabase database)
        {
            m_list = list;
            m_index = index;
            m_definition = definition;
            m_database = database;
            m_currentLevel = database.GetLevelForCount(0);
            IsActive = true;
        }

        /// <summary>
        /// The location the room belongs to.
        /// </summary>
        public CurrencyGeneratorGroup List { get { return m_list; } }
        public int Index { get { return m_index; } }
        public string ID { get { return m_definition.ID; } }
        public int Count { get { return m_count; } }
        public bool IsPurchased { get { return m_count > 0; } }

        /// <summary>
        /// False while raiders hold the room: it earns nothing.
        /// </summary>
        public bool IsActive { get; set; }

        public CurrencyGeneratorLevelDefinition CurrentLevel { get { return m_currentLevel; } }
        public MultiplierCollection ValueMultipliers { get { return m_valueMultipliers; } }
        public MultiplierCollection SpeedMultipliers { get { return m_speedMultipliers; } }

        /// <summary>
        /// The price of the next amount units: the first unit is the purchase, each upgrade after
        /// it costs CostGrowth times the one before.
        /// </summary>
        public double GetCost(int amount)
        {
            double cost = 0.0;
            int upgrades = amount;
            if (m_count == 0 && amount > 0)
            {
                cost = m_definition.PurchaseCost;
                upgrades--;
            }
            double growth = m_definition.CostGrowth;
            double first = m_definition.BaseCost * Math.Pow(growth, Math.Max(m_count - 1, 0));
            return cost + (growth == 1.0 ? first * upgrades : first * (Math.Pow(growth, upgrades) - 1.0) / (growth - 1.0));
        }

        /// <summary>
        /// Soft currency a second at time, with the multipliers of the room, its location and
        /// globalMultiplier whose types lie within types.
        /// </summary>
        public double CalculateOutputPerSecond(MultiplierTypes types, double time, double globalMultiplier)
        {
            if (!IsActive || m_count == 0)
            {
                return 0.0;
            }
            return m_definition.BaseOutput * m_count * m_currentLevel.Multiplier
                * m_valueMultipliers.GetMultiplier(types, time) * m_speedMultipliers.GetMultiplier(types, time)
                * m_list.GetMultiplier(types, time) * globalMultiplier;
        }

        /// <summary>
        /// Sets the count and its level; notify raises OnCountChanged and OnLevelChanged, a load
        /// sets them quietly.
        /// </summary>
        public void SetCount(int count, bool notify)
        {
            int oldCount = m_count;
            var oldLevel = m_currentLevel;
            m_count = count;
            m_currentLevel = m_database.GetLevelForCount(count);
            if (!notify)
            {
                return;
            }
            if (OnCountChanged != null)
            {
                OnCountChanged(oldCount, count);
            }
            if (oldLevel != m_currentLevel && OnLevelChanged != null)
            {
                OnLevelChanged(oldLevel, m_currentLevel);
            }
        }
    }
}

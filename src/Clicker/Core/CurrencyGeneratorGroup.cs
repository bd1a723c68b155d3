using System.Collections.Generic;

namespace Clicker.Core
{
    /// <summary>
    /// One location: its rooms, bought in order; the location counts as purchased once its first
    /// room is.
    /// </summary>
    public class CurrencyGeneratorGroup : IRaidEnvironment
    {
        private readonly int m_index;
        private readonly List<CurrencyGenerator> m_generators = new List<CurrencyGenerator>();
        private readonly MultiplierCollection m_valueMultipliers = new MultiplierCollection();
        private readonly MultiplierCollection m_speedMultipliers = new MultiplierCollection();

        public CurrencyGeneratorGroup(int index)
        {
            m_index = index;
        }

        public int Index { get { return m_index; } }
        public List<CurrencyGenerator> Generators { get { return m_generators; } }
        public MultiplierCollection ValueMultipliers { get { return m_valueMultipliers; } }
        public MultiplierCollection SpeedMultipliers { get { return m_speedMultipliers; } }

        /// <summary>
        /// What the location's trophy (its lowest room rarity) multiplies its rooms' value by.
        /// </summary>
        public double GetTrophyMultiplier()
        {
            return ManagerCollection.Get<TrophyManager>().GetEnvironmentMultiplier(m_index);
        }

        public bool IsPurchased
        {
            get { return m_generators.Count > 0 && m_generators[0].IsPurchased; }
        }

        /// <summary>
        /// Null when index is outside the location.
        /// </summary>
        public CurrencyGenerator GetGenerator(int index)
        {
            return index >= 0 && index < m_generators.Count ? m_generators[index] : null;
        }

        /// <summary>
        /// The number of rooms bought here.
        /// </summary>
        public int CountUnlockedGenerators()
        {
            int count = 0;
            for (int i = 0; i < m_generators.Count; i++)
            {
                if (m_generators[i].IsPurchased)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// The lowest rarity among all rooms here, bought or not.
        /// </summary>
        public CurrencyGeneratorRarity LowestGeneratorRarity()
        {
            var lowest = CurrencyGeneratorRarity.Count;
            for (int i = 0; i < m_generators.Count; i++)
            {
                if (m_generators[i].CurrentLevel.Rarity < lowest)
                {
                    lowest = m_generators[i].CurrentLevel.Rarity;
                }
            }
            return lowest;
        }

        public double GetMultiplier(MultiplierTypes types, double time)
        {
            return m_valueMultipliers.GetMultiplier(types, time) * m_speedMultipliers.GetMultiplier(types, time)
                * ((types & MultiplierTypes.Trophy) != 0 ? GetTrophyMultiplier() : 1);
        }

        public int RoomsUnlockedCount()
        {
            return CountUnlockedGenerators();
        }

        public bool FloorIsUnlocked(int roomIndex)
        {
            var generator = GetGenerator(roomIndex);
            return generator != null && generator.IsPurchased;
        }
    }
}

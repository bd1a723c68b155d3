using UnityEngine;

namespace Clicker.Core
{
    /// <summary>
    /// One level of a room, reached when its count reaches Count: the level's rarity, its stars and
    /// the multiplier on the room's output. Levels are shared by every room; their IDs are LVL000,
    /// LVL001, ... after Level.
    /// </summary>
    [System.Serializable]
    public class CurrencyGeneratorLevelDefinition : DatabaseDefinition
    {
        [SerializeField] private int m_level;
        [SerializeField] private int m_count;
        [SerializeField] private CurrencyGeneratorRarity m_rarity;
        [SerializeField] private int m_starCount;
        [SerializeField] private double m_multiplier = 1.0;

        private int m_nextCount;

        public override string ID { get { return "LVL" + m_level.ToString("000"); } }
        public int Level { get { return m_level; } }
        public int Count { get { return m_count; } }
        public CurrencyGeneratorRarity Rarity { get { return m_rarity; } }
        public int StarCount { get { return m_starCount; } }
        public double Multiplier { get { return m_multiplier; } }

        /// <summary>
        /// The count of the next level; the last level gives its own count.
        /// </summary>
        public int NextCount
        {
            get { return m_nextCount; }
            set { m_nextCount = value; }
        }
    }
}

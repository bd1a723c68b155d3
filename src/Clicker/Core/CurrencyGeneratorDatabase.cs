using System.Collections.Generic;
using UnityEngine;

namespace Clicker.Core
{
    /// <summary>
    /// The generator table: the rooms of every location in order, GeneratorsPerGroup to a location,
    /// and the levels the rooms share, lowest count first.
    /// </summary>
    public class CurrencyGeneratorDatabase : Database<CurrencyGeneratorDefinition>
    {
        public const string ResourcesDataFile = "Data/CurrencyGeneratorDatabase";

        [SerializeField] private int m_generatorsPerGroup = 1;
        [SerializeField] private List<CurrencyGeneratorLevelDefinition> m_levels = new List<CurrencyGeneratorLevelDefinition>();

        public int GeneratorsPerGroup { get { return m_generatorsPerGroup; } }
        public int GroupCount { get { return Count / m_generatorsPerGroup; } }

        /// <summary>
        /// The highest level whose count is reached; each level learns the next one's count.
        /// </summary>
        public CurrencyGeneratorLevelDefinition GetLevelForCount(int count)
        {
            CurrencyGeneratorLevelDefinition found = m_levels[0];
            for (int i = 0; i < m_levels.Count; i++)
            {
                m_levels[i].NextCount = i + 1 < m_levels.Count ? m_levels[i + 1].Count : m_levels[i].Count;
                if (m_levels[i].Count <= count)
                {
                    found = m_levels[i];
                }
            }
            return found;
        }
    }
}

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
        /// The highest level whose count is reached, told the count of the level after it.
        /// </summary>
        public CurrencyGeneratorLevelDefinition GetLevelForCount(int count)
        {
            int found = 0;
            for (int i = 1; i < m_levels.Count && m_levels[i].Count <= count; i++)
            {
                found = i;
            }
            var level = m_levels[found];
            level.NextCount = found + 1 < m_levels.Count ? m_levels[found + 1].Count : level.Count;
            return level;
        }
    }
}

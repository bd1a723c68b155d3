using UnityEngine;

public class CharacterLevelDatabase : SerializableDatabase<CharacterLevelDefinition> {

	public const string ResourcesDataFile = "Data/CharacterLevelDatabase";

	// Fast look up, but optimistic.
	// This has the potential to be a little less ideal, but we will assume in the design of the data that it is ok most of the time, and defer to the slower search if not
	public CharacterLevelDefinition GetDataForLevel(int level)
	{
		// Level 1 maps to index 0, and levels 0 or below clamp to 0. For example, row index 4 is
		// expected to hold level 5.
		int proposedIndex = Mathf.Max(0, level - 1);
		
		// Guard the guess so levels past the table's end go straight to the scan.
		if (proposedIndex < m_definitions.Count)
		{
			CharacterLevelDefinition def = m_definitions[proposedIndex];
			
			// If we find the exact match then return it
			if (def.Level == level)
			{
				return def;
			}
		}

		// Run through the data to find our match, but this is not the ideal case to use
		for(int i = 0; i < m_definitions.Count; i++)
		{
			CharacterLevelDefinition def = m_definitions[i];
			if (def.Level == level)
			{
				return m_definitions[i];
			}
		}

		// Null when no row holds the level, for example a level above the last row, so callers
		// must handle it.
		return null;
	}
}

[System.Serializable]
public class CharacterLevelDefinition : DatabaseDefinition {

	[SerializeField]
	private int	 m_monsterLevel;
	/// <summary>
	/// The cost to reach the next level is kept per rarity: Common, Rare and Epic each have their
	/// own column.
	/// </summary>
	[SerializeField]
	private int m_nextLevelCostCommon;
	[SerializeField]
	private int m_nextLevelCostRare;
	[SerializeField]
	private int m_nextLevelCostEpic;
    /// <summary>
    /// Held as a double, so gold costs can exceed the int range used by the per-rarity costs.
    /// </summary>
    [SerializeField]
    private double m_levelUpGoldCost;
	[SerializeField]
	private float m_damageMinMultiplier;
	[SerializeField]
	private float m_damageMaxMultipler;
	[SerializeField]
	private float m_healthMultiplier;
	[SerializeField]
	private float m_attackCooldownMultiplier;
	[SerializeField]
	private float m_movementSpeedMultipler;
	[SerializeField]
	private float m_reviveTimeSecondsMultiplier;
	[SerializeField]
	private float m_healthRegenPerSecondMultipler;
	[SerializeField]
	private float m_powerLevelMultiplier;
	/// <summary>
	/// The ID is the level as text, so level 7 has ID "7".
	/// </summary>
	public override string ID {
			get {
				return m_monsterLevel.ToString();
			}
		}

	public int Level {
		get { return m_monsterLevel; }
	}

	public int NextLevelCommon {
		get { return m_nextLevelCostCommon; }
	}

	public int NextLevelRare {
		get { return m_nextLevelCostRare; }
	}

	public int NextLevelEpic {
		get { return m_nextLevelCostEpic; }
	}

    public double LevelUpGoldCost {
        get { return m_levelUpGoldCost; }
    }

	public float MinDamageMultiplier {
		get { return m_damageMinMultiplier; }
	}

	public float MaxDamageMultiplier {
		get { return m_damageMaxMultipler; }
	}

	public float AttackCooldownMultiplier {
		get { return m_attackCooldownMultiplier; }
	}

	public float HealthMultiplier {
		get { return m_healthMultiplier; }
	}

	public float PowerLevelMultiplier {
		get { return m_powerLevelMultiplier; }
	}

	public float MovementSpeedMultipler {
		get { return m_movementSpeedMultipler; }
	}

	public float ReviveTimeSecondsMultiplier {
		get { return m_reviveTimeSecondsMultiplier; }
	}

	public float HealthRegenPerSecondMultipler {
		get { return m_healthRegenPerSecondMultipler; }
	}
}

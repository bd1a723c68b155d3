/*
 * Holds the stat definitions for characters and lets callers reorder them with the shared
 * CharacterSortUtility comparisons. Each CharacterDefinition is mostly serialized data read
 * through getters. Two static builders, TestRaider and FromTrap, make definitions in code instead
 * of loading them. GetSendNextCooldown reads its values from the DatabaseManager's PVP raid
 * values, which are set only once that manager's LoadData has run.
 */
using UnityEngine;

public class CharacterDatabase : SerializableDatabase<CharacterDefinition> {

	public const string ResourcesDataFile = "Data/CharacterDatabase";

	/// <summary>
	/// Each sort reorders the stored definitions in place, so any code that reads them by position
	/// sees the new order afterwards.
	/// </summary>
	public void SortByName()
	{
		m_definitions.Sort(CharacterSortUtility.SortByName);
	}

	public void SortByRarity()
	{
		m_definitions.Sort(CharacterSortUtility.SortByRarity);
	}

	public void SortByLocation()
	{
		m_definitions.Sort(CharacterSortUtility.SortByLocation);
	}

	public void SortByType()
	{
		m_definitions.Sort(CharacterSortUtility.SortByType);
	}
}

[System.Serializable]
public class CharacterDefinition : DatabaseDefinition {

	[SerializeField]
	private string	m_monsterId;
	[SerializeField]
	private string	m_monsterType;
	[SerializeField]
	private Rarity	m_rarity;
	[SerializeField]
	private int 	m_maxLevel;
	[SerializeField]
	private int		m_baseDamageMin;
	[SerializeField]
	private int		m_baseDamageMax;
	[SerializeField]
	private int		m_baseHealth;
	[SerializeField]
	private float	m_attackCooldown;
	[SerializeField]
	private Range	m_attackRange;
	[SerializeField]
	private float	m_attackProjectileSpeed;
	[SerializeField]
	private float	m_movementSpeed;
	[SerializeField]
	private string  m_movementSpeedType;
	[SerializeField]
	private int m_baseReviveTimeSeconds;
	[SerializeField]
	private float m_healthRegenPerSecond;
	/// <summary>
	/// These two fields have no SerializeField, so loaded data never fills them. They stay at zero
	/// unless code sets them, as TestRaider does.
	/// </summary>
	private float	m_attackKnockBackDistance;
	private float	m_attackKnockBackTime;
	[SerializeField]
	private string m_spellId;
	[SerializeField]
	private string m_passiveId;
	[SerializeField]
	private bool m_canBeOwned;
	[SerializeField]
	private int m_basePowerLevel;
	[SerializeField]
	private float m_baseDefensePowerLevel;
	[SerializeField]
	private float m_pushbackResistancePercentage;

	public override string ID {
		get {
			return m_monsterId;
		}
	}

	public string MonsterType {
		get {
			return m_monsterType;
		}
	}

	public Rarity Rarity {
		get {
			return m_rarity;
		}
	}

	public int	MaxLevel {
		get{ return m_maxLevel; }
	}
	
	public int	MinDamage {
		get{ return m_baseDamageMin; }
	}
	
	public int	MaxDamage {
		get{ return m_baseDamageMax; }
	}

	public int	BaseHealth {
		get{ return m_baseHealth; }
	}

	public Range AttackRange {
		get{ return m_attackRange; }
	}

	public float	AttackCooldown {
		get{ return m_attackCooldown; }
	}

	public float	AttackKnockBackDistance {
		get{ return m_attackKnockBackDistance; }
	}

	public float	AttackKnockBackTime {
		get{ return m_attackKnockBackTime; }
	}

	public float	AttackProjectileSpeed {
		get{ return m_attackProjectileSpeed; }
	}

	public float	MovementSpeed {
		get { return m_movementSpeed; }
	}

	public string	MovementSpeedTypeID {
		get { return m_movementSpeedType; }
	}

	public int ReviveTime {
		get { return m_baseReviveTimeSeconds; }
	}

	public float HealthRegenPerSecond {
		get { return m_healthRegenPerSecond; }
	}


	public string SpellID {
		get { return m_spellId; }
	}

	public string PassiveID {
		get { return m_passiveId; }
	}


	public bool CanBeOwned {
		get { return m_canBeOwned; }
	}


	public string Description {
		get {
			return "Description";
		}
	}
	
	public int BasePowerLevel {
		get { return m_basePowerLevel; }
	}

	public float BaseDefensePowerLevel {
		get { return m_baseDefensePowerLevel; }
	}

	public float PushbackResistancePercentage {
		get { return m_pushbackResistancePercentage; }
	}

	/// <summary>
	/// Builds a new, unownable definition on every get, with fixed test stats: damage 3 to 8,
	/// health 10, movement speed and cooldown 1. Fields it leaves alone keep their defaults, so the
	/// ID is null and the rarity is the enum's zero value.
	/// </summary>
	public static CharacterDefinition TestRaider {
		get {
			CharacterDefinition def = new CharacterDefinition();
			def.m_baseDamageMin = 3;
			def.m_baseDamageMax = 8;
			def.m_baseHealth = 10;
			def.m_movementSpeed = 1.0f;
			def.m_attackCooldown = 1.0f;
			def.m_canBeOwned = false;
			def.m_attackKnockBackDistance = 0;
			def.m_attackKnockBackTime = 0;
			def.m_attackProjectileSpeed = 0;
			return def;
		}
	}

	/// <summary>
	/// What a placed trap stands as on a raid: the trap's id, rarity, top level and spell, and 1
	/// health, which nothing takes, since raiders fight defenders only.
	/// </summary>
	public static CharacterDefinition FromTrap(TrapDefinition trap) {
		CharacterDefinition def = new CharacterDefinition();
		def.m_monsterId = trap.ID;
		def.m_rarity = trap.Rarity;
		def.m_maxLevel = trap.MaxLevel;
		def.m_spellId = trap.SpellID;
		def.m_baseHealth = 1;
		return def;
	}

    /// <summary>
    /// Picks the raider cooldown by rarity. Rare and Common have their own values, and every other
    /// rarity falls through to the Epic value. PVPRaidValues is unset until
    /// DatabaseManager.LoadData has run, so this must not be called before that.
    /// </summary>
    public float GetSendNextCooldown()
    {
        switch (m_rarity)
        {
            case Rarity.Rare:
                return ManagerCollection.Get<DatabaseManager>().PVPRaidValues.RaiderCooldownSecondsRare;

            case Rarity.Common:
                return ManagerCollection.Get<DatabaseManager>().PVPRaidValues.RadierCooldownSecondsCommon;

            default:
                return ManagerCollection.Get<DatabaseManager>().PVPRaidValues.RaiderCooldownSecondsEpic;
        }
    }
}

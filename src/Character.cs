using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A monster made from a CharacterDefinition at a level: its health, damage, cooldown and power
/// are the definition's base values scaled by the level's row of the CharacterLevelDatabase. It
/// casts its active and passive spells, and spells and taps hurt or heal it. Defenders hold the
/// dungeon's rooms, raiders attack them.
/// </summary>
public abstract class Character : ISpellCaster, ISpellTarget
{
	public enum Side
	{
		Attack,
		Defense
	}

	/// <summary>
	/// Whose dungeon a monster's stats are shown for.
	/// </summary>
	public enum DungeonOfInterest
	{
		Enemy,
		MonsterManagementSelected,
		ViewingCollection
	}

	/// <summary>
	/// A shot the character has fired and the raid has still to launch.
	/// </summary>
	public class ProjectileSpawn
	{
		private readonly Character m_target;

		public ProjectileSpawn(Character target)
		{
			m_target = target;
		}

		public Character Target { get { return m_target; } }
	}

	protected readonly CharacterDefinition m_definition;
	protected int m_level;
	protected int m_health;
	private CharacterLevelDefinition m_levelData;
	private double m_attackCooldown;
	private float m_regenCarry;
	private readonly Queue<ProjectileSpawn> m_projectiles = new Queue<ProjectileSpawn>();
	private float m_roomPosition;
	private double m_stunRemaining;
	protected readonly ISpell m_activeSpell;
	protected readonly ISpell m_passiveSpell;

	public event Action<DamageInfo> Hurt;

	protected Character(CharacterDefinition definition, int level)
	{
		m_definition = definition;
		m_level = level;
		m_health = MaxHealth;
		m_activeSpell = SpellFactory.CreateFromDefinitionID(this, definition.SpellID);
		m_passiveSpell = SpellFactory.CreateFromDefinitionID(this, definition.PassiveID);
	}

	public CharacterDefinition Definition { get { return m_definition; } }
	public int Level { get { return m_level; } }
	public int MaxLevel { get { return m_definition.MaxLevel; } }
	public int Health { get { return m_health; } }

	public abstract int EnvironmentIndex { get; }
	public abstract int RoomIndex { get; }

	/// <summary>
	/// Where in its room the character stands, from 0 at the room's start to 1 at its end.
	/// </summary>
	public float RoomPosition { get { return m_roomPosition; } }

	public ISpell ActiveSpell { get { return m_activeSpell; } }
	public ISpell PassiveSpell { get { return m_passiveSpell; } }

	public void SetRoomPosition(float roomPosition)
	{
		m_roomPosition = roomPosition;
	}

	public int MaxHealth
	{
		get { return Mathf.FloorToInt(m_definition.BaseHealth * LevelMultiplier(l => l.HealthMultiplier)); }
	}

	public bool IsAlive()
	{
		return m_health > 0;
	}

	/// <summary>
	/// Only the living can be hit.
	/// </summary>
	public virtual bool IsTargetable()
	{
		return IsAlive();
	}

	/// <summary>
	/// The level's row, fetched again only when the level changes; null past the table's end.
	/// </summary>
	public CharacterLevelDefinition GetLevelData()
	{
		if (m_levelData == null || m_levelData.Level != m_level)
		{
			m_levelData = ManagerCollection.Get<CharacterManager>().CharacterLevelDatabase.GetDataForLevel(m_level);
		}
		return m_levelData;
	}

	/// <summary>
	/// The level row's multiplier, or 1 when the level has no row.
	/// </summary>
	protected float LevelMultiplier(System.Func<CharacterLevelDefinition, float> multiplier)
	{
		CharacterLevelDefinition levelData = GetLevelData();
		return levelData != null ? multiplier(levelData) : 1.0f;
	}

	public int DetermineMinDamage()
	{
		return Mathf.FloorToInt(m_definition.MinDamage * LevelMultiplier(l => l.MinDamageMultiplier));
	}

	public int DetermineMaxDamage()
	{
		return Mathf.FloorToInt(m_definition.MaxDamage * LevelMultiplier(l => l.MaxDamageMultiplier));
	}

	/// <summary>
	/// Int Random.Range leaves out its maximum, hence the +1 that makes the max damage reachable.
	/// </summary>
	public int GenerateRandomUnmodifiedAttackDamage()
	{
		return Random.Range(DetermineMinDamage(), DetermineMaxDamage() + 1);
	}

	public float DetermineAttackCooldown()
	{
		return m_definition.AttackCooldown * LevelMultiplier(l => l.AttackCooldownMultiplier) * RoomEffect(CharacterEffectManager.EffectType.AttackCooldown);
	}

	public float DetermineMovementSpeed()
	{
		return m_definition.MovementSpeed * LevelMultiplier(l => l.MovementSpeedMultipler) * RoomEffect(CharacterEffectManager.EffectType.MovementSpeed);
	}

	/// <summary>
	/// The product of the spell multipliers of that type in force in the character's room.
	/// </summary>
	public float RoomEffect(CharacterEffectManager.EffectType type)
	{
		return ManagerCollection.Get<CharacterEffectManager>().Product(type, EnvironmentIndex, RoomIndex);
	}

	/// <summary>
	/// A stunned character neither attacks nor walks until its stun runs out.
	/// </summary>
	public bool IsStunned { get { return m_stunRemaining > 0.0; } }

	public void Stun(double seconds)
	{
		m_stunRemaining = System.Math.Max(m_stunRemaining, seconds);
	}

	public float DetermineHealthRegenPerSecond()
	{
		return m_definition.HealthRegenPerSecond * LevelMultiplier(l => l.HealthRegenPerSecondMultipler);
	}

	/// <summary>
	/// Power on defence uses the definition's defence power, on attack its base power.
	/// </summary>
	public float DeterminePowerLevel(Side side)
	{
		float basePower = side == Side.Defense ? m_definition.BaseDefensePowerLevel : m_definition.BasePowerLevel;
		return basePower * LevelMultiplier(l => l.PowerLevelMultiplier);
	}

	public Range GetCurrentAttackRangeBand()
	{
		return m_definition.AttackRange;
	}

	/// <summary>
	/// Levels past the definition's maximum are capped to it; the health keeps within the new
	/// maximum.
	/// </summary>
	public virtual void SetLevel(int level)
	{
		m_level = Mathf.Min(level, MaxLevel);
		m_health = Mathf.Min(m_health, MaxHealth);
	}

	/// <summary>
	/// Takes health down, not below 0; reaching 0 kills the character.
	/// </summary>
	public void ApplyDamage(int amount)
	{
		if (!IsAlive() || amount <= 0)
		{
			return;
		}

		m_health = Mathf.Max(0, m_health - amount);
		if (m_health == 0)
		{
			OnDied();
		}
	}

	/// <summary>
	/// Gives health back to the living, up to the maximum.
	/// </summary>
	public void Heal(int amount)
	{
		if (IsAlive() && amount > 0)
		{
			m_health = Mathf.Min(MaxHealth, m_health + amount);
		}
	}

	/// <summary>
	/// A Heal gives health back; anything else takes it. Either way Hurt hears of it.
	/// </summary>
	public void Damage(DamageInfo damageInfo)
	{
		if (damageInfo.Type == DamageType.Heal)
		{
			Heal(damageInfo.Amount);
		}
		else
		{
			ApplyDamage(damageInfo.Amount);
		}

		if (Hurt != null)
		{
			Hurt(damageInfo);
		}
	}

	/// <summary>
	/// The tap damage multiplier of the character's spell effects in force.
	/// </summary>
	public float CalculateTapDamageMultiplier()
	{
		return m_activeSpell.TapDamageMultiplier() * m_passiveSpell.TapDamageMultiplier();
	}

	/// <summary>
	/// Stops the effect of that id, when one of the character's spells runs it.
	/// </summary>
	public void ClearOngoingEffect(ulong id)
	{
		m_activeSpell.StopEffect(id);
		m_passiveSpell.StopEffect(id);
	}

	protected virtual void OnDied()
	{
	}

	/// <summary>
	/// A poke casts the active spell, when the player may cast it now.
	/// </summary>
	public void OnTap()
	{
		m_activeSpell.PlayerCast();
	}

	public bool IsAllowedToCastSpells()
	{
		return IsAlive();
	}

	public void OnSpellCast(ISpell spell)
	{
	}

	public void OnSpellEffectApplied(OngoingEffect effect, ISpellTarget target)
	{
	}

	/// <summary>
	/// A raid tick: the living regain health at their regen rate and their attack cools down.
	/// </summary>
	public virtual void RaidUpdate(double deltaTime)
	{
		if (!IsAlive())
		{
			return;
		}

		m_regenCarry += (float)(DetermineHealthRegenPerSecond() * deltaTime);
		int regained = Mathf.FloorToInt(m_regenCarry);
		if (regained > 0)
		{
			m_regenCarry -= regained;
			Heal(regained);
		}

		m_attackCooldown = System.Math.Max(0.0, m_attackCooldown - deltaTime);
		m_stunRemaining -= deltaTime;
	}

	public bool IsAttackReady()
	{
		return IsAlive() && !IsStunned && m_attackCooldown <= 0.0;
	}

	/// <summary>
	/// Fires at target: the shot waits in the queue for the raid to launch it, and the attack
	/// cools down. Nothing is fired while the attack is cooling down.
	/// </summary>
	public bool Attack(Character target)
	{
		if (target == null || !IsAttackReady() || !target.IsTargetable())
		{
			return false;
		}

		m_projectiles.Enqueue(new ProjectileSpawn(target));
		m_attackCooldown = DetermineAttackCooldown();
		return true;
	}

	public bool HasProjectilesQueued()
	{
		return m_projectiles.Count > 0;
	}

	public ProjectileSpawn DequeueProjectile()
	{
		return m_projectiles.Dequeue();
	}

	public override string ToString()
	{
		return string.Format("{0} {1} (level {2})", GetType().Name, m_definition.ID, m_level);
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The effects in force on the whole dungeon or on one room: tap damage multipliers, the
/// multiplier and per-raid add-ons of the prestige currency (dungeon dollars), and the spell
/// multipliers of the monsters' attack damage, attack cooldown and movement speed in a room. Each source (an
/// artifact, a spell) sets its own value for a type and removes it when it ends.
/// </summary>
public class CharacterEffectManager : MonoBehaviour
{
	public enum EffectType
	{
		TapDamage,
		PvPTapDamage,
		DungeonDollars,
		DungeonDollarsAddOn,
		PvPDungeonDollarsAddOn,
		AttackDamage,
		AttackCooldown,
		MovementSpeed
	}

	private class Effect
	{
		public object Source;
		public EffectType Type;
		public float Value;
		public int EnvironmentIndex;
		public int RoomIndex;

		public bool IsGlobal { get { return EnvironmentIndex < 0; } }
	}

	private readonly List<Effect> m_effects = new List<Effect>();

	/// <summary>
	/// Sets source's value for type, replacing the one it set before. A room (environmentIndex and
	/// roomIndex of 0 or more) limits it to that room; otherwise it counts everywhere.
	/// </summary>
	public void SetEffect(object source, EffectType type, float value, int environmentIndex = -1, int roomIndex = -1)
	{
		m_effects.RemoveAll(e => e.Source == source && e.Type == type);
		m_effects.Add(new Effect { Source = source, Type = type, Value = value, EnvironmentIndex = environmentIndex, RoomIndex = roomIndex });
	}

	public void RemoveEffects(object source)
	{
		m_effects.RemoveAll(e => e.Source == source);
	}

	/// <summary>
	/// The product of the dungeon-wide tap multipliers: those for the player's own dungeon, or
	/// those for attacking another's.
	/// </summary>
	public float GlobalTapDamageMultiplier(bool inOwnDungeon)
	{
		return Product(inOwnDungeon ? EffectType.TapDamage : EffectType.PvPTapDamage, -1, -1);
	}

	public bool HasGlobalTapDamageMultiplier(bool inOwnDungeon)
	{
		EffectType type = inOwnDungeon ? EffectType.TapDamage : EffectType.PvPTapDamage;
		return m_effects.Exists(e => e.Type == type && e.IsGlobal && e.Value != 1.0f);
	}

	public float RoomTapDamageMultiplier(int environmentIndex, int roomIndex)
	{
		return Product(EffectType.TapDamage, environmentIndex, roomIndex);
	}

	public float GlobalDungeonDollarsPrestigeMultiplier()
	{
		return Product(EffectType.DungeonDollars, -1, -1);
	}

	/// <summary>
	/// The dungeon dollars added for each audit won, or for each PvP raid won; add-ons sum.
	/// </summary>
	public float GlobalDungeonDollarsAddOn(bool isPVP = false)
	{
		EffectType type = isPVP ? EffectType.PvPDungeonDollarsAddOn : EffectType.DungeonDollarsAddOn;
		float total = 0.0f;
		foreach (Effect effect in m_effects)
		{
			if (effect.Type == type && effect.IsGlobal)
			{
				total += effect.Value;
			}
		}
		return total;
	}

	public float Product(EffectType type, int environmentIndex, int roomIndex)
	{
		float product = 1.0f;
		foreach (Effect effect in m_effects)
		{
			if (effect.Type == type && effect.EnvironmentIndex == environmentIndex && effect.RoomIndex == roomIndex)
			{
				product *= effect.Value;
			}
		}
		return product;
	}
}

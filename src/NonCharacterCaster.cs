using System;

/// <summary>
/// A caster that is no character in the dungeon (a player level, a subscription, a monthly card):
/// always able to cast, level 1 unless a subclass says otherwise, standing in the first room.
/// </summary>
public class NonCharacterCaster : ISpellCaster
{
	public event Action<DamageInfo> Hurt { add { } remove { } }

	public virtual int Level { get { return 1; } }
	public int MaxHealth { get { return 0; } }
	public int EnvironmentIndex { get { return 0; } }
	public int RoomIndex { get { return 0; } }
	public float RoomPosition { get { return 0.0f; } }

	public int DetermineMinDamage()
	{
		return 0;
	}

	public bool IsAllowedToCastSpells()
	{
		return true;
	}

	public bool IsAlive()
	{
		return true;
	}

	public void OnSpellCast(ISpell spell)
	{
	}

	public void OnSpellEffectApplied(OngoingEffect effect, ISpellTarget target)
	{
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How effect values and durations grow with the caster's level, and the effects in force: an
/// applied effect that lasts counts towards Multiplier until it is removed.
/// </summary>
public static class SpellEffects
{
	private static readonly List<OngoingEffect> s_inForce = new List<OngoingEffect>();

	/// <summary>
	/// The value grown by its per-level fraction for each level above 1: 0.2 with 0.5 per level
	/// gives 0.4 at level 3. Levels below 1 count as 1.
	/// </summary>
	public static float LevelledMultiply(float value, SpellEffectDefinition definition, int level)
	{
		return value * (1.0f + definition.ValuePerLevel * (Mathf.Max(level, 1) - 1));
	}

	public static double LevelledDuration(SpellEffectDefinition definition, int level)
	{
		return definition.DurationSeconds * (1.0 + definition.DurationPerLevel * (Mathf.Max(level, 1) - 1));
	}

	public static void Apply(OngoingEffect effect)
	{
		if (effect.IsActuallyOngoing())
		{
			s_inForce.Add(effect);
		}
	}

	public static void Remove(OngoingEffect effect)
	{
		s_inForce.Remove(effect);
	}

	/// <summary>
	/// 1 plus the levelled change of every effect in force that uses the field: two effects with a
	/// gold production multiplier of 0.25 give 1.5.
	/// </summary>
	public static float Multiplier(Func<SpellEffectDefinition, float> field)
	{
		float multiplier = 1.0f;
		for (int i = 0; i < s_inForce.Count; ++i)
		{
			float value = field(s_inForce[i].Definition);
			if (SpellHelper.IsValidMultiplier(value))
			{
				multiplier += s_inForce[i].LevelledValue(value);
			}
		}
		return multiplier;
	}

	/// <summary>
	/// A new game starts with no effects in force.
	/// </summary>
	public static void Clear()
	{
		s_inForce.Clear();
	}
}

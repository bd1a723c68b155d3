using Clicker.Core;
using UnityEngine;

/// <summary>
/// How effect values and durations grow with the caster's level, and what an applied effect does:
/// generated gold is paid into the soft currency wallet at once, and a lasting effect's gold
/// production multipliers join the rooms' own (as Spell multipliers) while it is in force.
/// </summary>
public static class SpellEffects
{
	/// <summary>
	/// The output that generated gold is measured in: the rooms online, with spells, trophies and
	/// the wheel.
	/// </summary>
	public const MultiplierTypes GenerateGoldTypes = MultiplierTypes.Spell | MultiplierTypes.Trophy | MultiplierTypes.Wheel | MultiplierTypes.OnlyOnline;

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

	/// <summary>
	/// The one-off part of an applied effect: its levelled seconds of the rooms' output, paid now.
	/// </summary>
	public static void Apply(OngoingEffect effect)
	{
		float seconds = effect.Definition.GenerateGoldSeconds;
		if (SpellHelper.IsValidMultiplier(seconds))
		{
			double perSecond = CurrencyGeneratorManager.Instance.CalculateTotalMultipliedOutputPerSecond(GenerateGoldTypes);
			Profile.Instance.GetWallet(Currency.SoftCurrency).Add(effect.LevelledValue(seconds) * perSecond);
		}
	}

	/// <summary>
	/// Adds the lasting effect's value and speed multipliers to the rooms, until its time left runs
	/// out (for good when it lasts until stopped). Returns them for TakeOutOfForce.
	/// </summary>
	public static CurrencyGeneratorMultiplier[] PutInForce(OngoingEffect effect)
	{
		var rooms = CurrencyGeneratorManager.Instance;
		return new CurrencyGeneratorMultiplier[]
		{
			AddMultiplier(effect, effect.Definition.GoldProductionMultiplier, rooms.ValueMultipliers),
			AddMultiplier(effect, effect.Definition.GoldProductionSpeedMultiplier, rooms.SpeedMultipliers),
		};
	}

	public static void TakeOutOfForce(CurrencyGeneratorMultiplier[] multipliers)
	{
		var rooms = CurrencyGeneratorManager.Instance;
		rooms.ValueMultipliers.TimedMultipliers.Remove(multipliers[0]);
		rooms.SpeedMultipliers.TimedMultipliers.Remove(multipliers[1]);
	}

	private static CurrencyGeneratorMultiplier AddMultiplier(OngoingEffect effect, float value, MultiplierCollection multipliers)
	{
		if (!SpellHelper.IsValidMultiplier(value))
		{
			return null;
		}
		double now = DKCTime.UtcNowTimestamp;
		double end = effect.TimeRemaining > 0 ? now + effect.TimeRemaining : double.MaxValue;
		var multiplier = new CurrencyGeneratorMultiplier(1.0 + effect.LevelledValue(value), now, end, MultiplierTypes.Spell);
		multipliers.TimedMultipliers.Add(multiplier);
		return multiplier;
	}
}

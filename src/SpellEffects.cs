using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// How effect values and durations grow with the caster's level, and what an applied effect does:
/// generated gold is paid into the soft currency wallet at once, the nuke and curse (times the
/// caster's least damage) hurt, the stun stops and the push sends back the raiders of the room it
/// was cast in, and the heal (times the caster's health) heals that room's defender; a spell card
/// cast on the raiders' side (SpellCard.Team) hurts the defender and heals the raiders. A lasting
/// effect's gold production multipliers join the rooms' own (as Spell multipliers), its attack and
/// movement multipliers those of the monsters in its room, its dungeon dollar bonus the add-ons of
/// each audit, while it is in force.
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

		SpellEffectDefinition definition = effect.Definition;
		int damage = effect.Caster.DetermineMinDamage();
		// A spell card cast in an opponent's dungeon fights with the raiders: there its room is that
		// of the location raided, the one shown.
		SpellCard card = effect.Caster as SpellCard;
		bool attacking = card != null && card.Team == Teams.Attacker;
		int environmentIndex = attacking ? EnvironmentManager.CurrentEnvironmentIndex : effect.CastEnvironmentIndex;
		var raiders = new List<Character>();
		var inRoom = ManagerCollection.Get<RaidManager>().RaidersInRoom(environmentIndex, effect.CastRoomIndex);
		while (inRoom.MoveNext())
		{
			raiders.Add(inRoom.Current);
		}
		var defenders = new List<Character>();
		Defender defender = ManagerCollection.Get<CharacterManager>().GetDefender(environmentIndex, effect.CastRoomIndex);
		if (defender != null)
		{
			defenders.Add(defender);
		}
		foreach (Character foe in attacking ? defenders : raiders)
		{
			Hit(foe, effect.LevelledValue(definition.Nuke) * damage, DamageType.Spell);
			Hit(foe, effect.LevelledValue(definition.Curse) * damage, DamageType.Curse);
			foe.Stun(effect.LevelledValue(definition.StunDurationSeconds));
			foe.SetRoomPosition(Mathf.Max(0.0f, foe.RoomPosition - effect.LevelledValue(definition.PushDistance)));
		}
		foreach (Character friend in attacking ? raiders : defenders)
		{
			Hit(friend, effect.LevelledValue(definition.Heal) * effect.Caster.MaxHealth, DamageType.Heal);
		}
	}

	private static void Hit(ISpellTarget target, float amount, DamageType type)
	{
		if (amount >= 1.0f)
		{
			target.Damage(new DamageInfo(Mathf.FloorToInt(amount), type));
		}
	}

	/// <summary>
	/// Adds the lasting effect's value and speed multipliers to the rooms, until its time left runs
	/// out (for good when it lasts until stopped), and its monster multipliers to its room. Returns
	/// them for TakeOutOfForce.
	/// </summary>
	public static CurrencyGeneratorMultiplier[] PutInForce(OngoingEffect effect)
	{
		var rooms = CurrencyGeneratorManager.Instance;
		var multipliers = new CurrencyGeneratorMultiplier[]
		{
			AddMultiplier(effect, effect.Definition.GoldProductionMultiplier, rooms.ValueMultipliers),
			AddMultiplier(effect, effect.Definition.GoldProductionSpeedMultiplier, rooms.SpeedMultipliers),
		};
		// The monster multipliers are kept under the returned array, which TakeOutOfForce is given.
		SetRoomEffect(multipliers, effect, CharacterEffectManager.EffectType.AttackDamage, effect.Definition.AttackDamageMultiplier);
		SetRoomEffect(multipliers, effect, CharacterEffectManager.EffectType.AttackCooldown, effect.Definition.AttackCooldownMultiplier);
		SetRoomEffect(multipliers, effect, CharacterEffectManager.EffectType.MovementSpeed, effect.Definition.MovementSpeedMultiplier);
		if (effect.Definition.DungeonDollarBonusIncrease > 0)
		{
			ManagerCollection.Get<CharacterEffectManager>().SetEffect(multipliers, CharacterEffectManager.EffectType.DungeonDollarsAddOn, effect.LevelledValue(effect.Definition.DungeonDollarBonusIncrease));
		}
		return multipliers;
	}

	private static void SetRoomEffect(object source, OngoingEffect effect, CharacterEffectManager.EffectType type, float value)
	{
		if (SpellHelper.IsValidMultiplier(value))
		{
			ManagerCollection.Get<CharacterEffectManager>().SetEffect(source, type, 1.0f + effect.LevelledValue(value), effect.CastEnvironmentIndex, effect.CastRoomIndex);
		}
	}

	public static void TakeOutOfForce(CurrencyGeneratorMultiplier[] multipliers)
	{
		ManagerCollection.Get<CharacterEffectManager>().RemoveEffects(multipliers);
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

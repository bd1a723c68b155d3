/*
 * Turns a spell definition into display text by filling a fixed array of string.Format arguments,
 * one slot per SpellValue member, and formatting the caller's template with it.
 * GetSpellDescription looks up the spell's two effects through the CharacterManager's effect
 * database and lets one fill routine per effect write that effect's slots. It then writes the
 * cooldown slot itself. Each fill routine gets its raw number from GetSpellEffectValue, which
 * scales the effect by the caster's level and stats.
 */
using System;
using Clicker.Core;
using Clicker.Core.Helpers;
using Clicker.StateBuilder;
using GalrorelClicker.Scripts.Helpers;

public static class SpellFormatter
{
    /// <summary>
    /// Argument positions: a template refers to member N as {N}, so {8} is the cooldown; Count is
    /// not a slot and only sizes the array.
    /// </summary>
    public enum SpellValue
    {
        Effect1ValueFormatted,
        Effect1Value,
        Effect1Duration,
        Effect1Delay,

        Effect2ValueFormatted,
        Effect2Value,
        Effect2Duration,
        Effect2Delay,

        SpellCooldown,

        Count,
    }

    private const int PARAMETER_COUNT = (int)SpellValue.Count;

    public static string GetSpellDescription(ISpellCaster caster, SpellDefinition spellDefinition, string format, double durationOverride = -1, int precision = 1)
    {
        if (spellDefinition == null)
            return "-";

        // Slots of a missing effect stay null, and string.Format renders a null argument as empty
        // text, so a template naming them still formats.
        object[] parameters = new object[PARAMETER_COUNT];

        var effect1 = ManagerCollection.Get<CharacterManager>().SpellEffectDatabase.GetDefinitionByStringId(spellDefinition.Effect1, true);
        var effect2 = ManagerCollection.Get<CharacterManager>().SpellEffectDatabase.GetDefinitionByStringId(spellDefinition.Effect2, true);

        if (effect1 != null)
            FillSpellEffect1Parameters(caster, effect1, parameters, durationOverride, precision);

        if (effect2 != null)
            FillSpellEffect2Parameters(caster, effect2, parameters, durationOverride, precision);

        double time = spellDefinition.CooldownSeconds;
        // A cooldown of whole minutes drops decimals: 120 s gives 2 with remainder 0, so precision
        // becomes 0, while 90 s gives 1.5 and keeps the caller's precision. The effect slots are
        // already filled, so only the cooldown sees this change.
        bool cutPrecision = time/60d%1 == 0;
        precision = cutPrecision ? 0 : precision;
        parameters[(int)SpellValue.SpellCooldown] = time.TimeToString(precision);
        return string.Format(format, parameters);
    }

    /// <summary>
    /// Writes effect 1's value, its ×100 value, duration and delay into slots 0 to 3; the effect 2
    /// routine below does the same for slots 4 to 7.
    /// </summary>
    public static void FillSpellEffect1Parameters(ISpellCaster caster, SpellEffectDefinition spellEffect, object[] parameters, double durationOverride, int precision)
    {
        double num = GetSpellEffectValue(caster, spellEffect);
        string effectValueFormat = string.Empty;
        string dungeonDollarBonus = string.Empty;

        // Stun effects are shown as time; all others as currency of the absolute value, so -0.25
        // shows as 0.25 and its ×100 slot is formatted from 25.
        if (spellEffect.StunDurationSeconds > 0)
        {
            effectValueFormat = num.TimeToString(precision);
            dungeonDollarBonus = (num *100).TimeToString(precision);
        }
        else
        {
            num = Math.Abs(num);
            effectValueFormat = num.CurrencyToString();
            dungeonDollarBonus = (num*100).CurrencyToString(0);
        }

        parameters[(int)SpellValue.Effect1Value] = effectValueFormat;
        parameters[(int)SpellValue.Effect1ValueFormatted] = dungeonDollarBonus;

        // The default -1 selects the duration levelled for the caster; any override above -1,
        // including 0, replaces it.
        double duration =(durationOverride > -1) ? durationOverride :  SpellEffects.LevelledDuration(spellEffect, caster.Level);
        parameters[(int)SpellValue.Effect1Duration] = duration.TimeToString(precision);
        parameters[(int)SpellValue.Effect1Delay] = spellEffect.DelaySeconds.TimeToString(precision);
    }

    public static void FillSpellEffect2Parameters(ISpellCaster caster, SpellEffectDefinition spellEffect, object[] parameters, double durationOverride, int precision)
    {
        double num = GetSpellEffectValue(caster, spellEffect);
        string effectValueFormat = string.Empty;
        string dungeonDollarBonus = string.Empty;
        if (spellEffect.StunDurationSeconds > 0)
        {
            effectValueFormat = num.TimeToString(precision);
            dungeonDollarBonus = (num * 100).TimeToString(precision);
        }
        else
        {
            num = Math.Abs(num);
            effectValueFormat = num.CurrencyToString();
            dungeonDollarBonus = (num * 100).CurrencyToString(0);
        }

        parameters[(int)SpellValue.Effect2Value] = effectValueFormat;
        parameters[(int)SpellValue.Effect2ValueFormatted] = dungeonDollarBonus;

        double duration = (durationOverride > -1) ? durationOverride : SpellEffects.LevelledDuration(spellEffect, caster.Level);
        parameters[(int)SpellValue.Effect2Duration] = duration.TimeToString(precision);
        parameters[(int)SpellValue.Effect2Delay] = spellEffect.DelaySeconds.TimeToString(precision);
    }
    /// <summary>
    /// Only the first field in this fixed order holding a usable multiplier counts, so an effect
    /// with both Heal and Nuke reports the heal. Heal scales by max health, Nuke by minimum damage
    /// and gold generation by output per second; other fields return the levelled multiplier
    /// itself, and 0 when none applies.
    /// </summary>
    private static double GetSpellEffectValue(ISpellCaster caster, SpellEffectDefinition definition)
    {
        if (SpellHelper.IsValidMultiplier(definition.Heal))
            return SpellEffects.LevelledMultiply(definition.Heal, definition, caster.Level) * caster.MaxHealth;
        if (SpellHelper.IsValidMultiplier(definition.Nuke))
            return SpellEffects.LevelledMultiply(definition.Nuke, definition, caster.Level) * caster.DetermineMinDamage();
        if (SpellHelper.IsValidMultiplier(definition.StunDurationSeconds))
            return SpellEffects.LevelledMultiply(definition.StunDurationSeconds, definition, caster.Level);
        if (SpellHelper.IsValidMultiplier(definition.PushDistance))
            return SpellEffects.LevelledMultiply(definition.PushDistance, definition, caster.Level);
        if (SpellHelper.IsValidMultiplier(definition.GenerateGoldSeconds))
        {
            // Example: 30 levelled seconds at an output of 10 per second yields 300.
            double genValue = ManagerCollection.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(
                MultiplierTypes.Spell | MultiplierTypes.Trophy | MultiplierTypes.Wheel | MultiplierTypes.OnlyOnline);
            float spellBonus = SpellEffects.LevelledMultiply(definition.GenerateGoldSeconds, definition, caster.Level);
            return spellBonus * genValue;
        }
        if (SpellHelper.IsValidMultiplier(definition.BaseHealthMultiplier))
            return SpellEffects.LevelledMultiply(definition.BaseHealthMultiplier, definition, caster.Level);
        if (SpellHelper.IsValidMultiplier(definition.AttackDamageMultiplier))
            return SpellEffects.LevelledMultiply(definition.AttackDamageMultiplier, definition, caster.Level);
        if (SpellHelper.IsValidMultiplier(definition.AttackCooldownMultiplier))
            return SpellEffects.LevelledMultiply(definition.AttackCooldownMultiplier, definition, caster.Level);
        if (SpellHelper.IsValidMultiplier(definition.TapDamageMultiplier))
            return SpellEffects.LevelledMultiply(definition.TapDamageMultiplier, definition, caster.Level);

        if (SpellHelper.IsValidMultiplier(definition.GoldProductionMultiplier))
            return SpellEffects.LevelledMultiply(definition.GoldProductionMultiplier, definition, caster.Level);
        if (SpellHelper.IsValidMultiplier(definition.GoldProductionSpeedMultiplier))
            return SpellEffects.LevelledMultiply(definition.GoldProductionSpeedMultiplier, definition, caster.Level);
        if (SpellHelper.IsValidMultiplier(definition.MovementSpeedMultiplier))
            return SpellEffects.LevelledMultiply(definition.MovementSpeedMultiplier, definition, caster.Level);
        // Tested with a plain positive check rather than IsValidMultiplier.
        if (definition.DungeonDollarBonusIncrease > 0)
            return SpellEffects.LevelledMultiply(definition.DungeonDollarBonusIncrease, definition, caster.Level);

        if (SpellHelper.IsValidMultiplier(definition.Curse))
            return SpellEffects.LevelledMultiply(definition.Curse, definition, caster.Level);

        return 0;
    }
}

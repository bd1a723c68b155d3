/// <summary>
/// Builds the string table keys of the game's named things: locations, rooms, rarities, traps,
/// spell cards and tournament tiers. Ids are upper-cased, so "spikes" gives "TRAP_SPIKES_NAME".
/// </summary>
public static class LocalisationStrings
{
    public const string TournamentTier = "PVP_TOURNAMENT_TIER";

    public static string GetLocationName(int locationIndex)
    {
        return $"LOCATION_{locationIndex}_NAME";
    }

    /// <summary>
    /// The location's name with its number, as the top bar shows it.
    /// </summary>
    public static string GetLocationNameNumbered(int locationIndex)
    {
        return $"LOCATION_{locationIndex}_NAME_NUMBERED";
    }

    public static string GetRoomName(int locationIndex, int roomIndex)
    {
        return $"LOCATION_{locationIndex}_ROOM_{roomIndex}_NAME";
    }

    public static string GetTrapName(string trapId)
    {
        return $"TRAP_{trapId.ToUpperInvariant()}_NAME";
    }

    public static string GetRarity(Rarity rarity)
    {
        return $"RARITY_{rarity.ToString().ToUpperInvariant()}";
    }

    public static string GetSpellDescription(string spellId)
    {
        return $"SPELL_{spellId.ToUpperInvariant()}_DESCRIPTION";
    }

    /// <summary>
    /// A trap's spell described in the current language, its values filled in as cast at level 1;
    /// "-" without a spell.
    /// </summary>
    public static string GetFullSpellDescription(Trap trap, SpellDefinition spell)
    {
        return GetFullSpellDescription(new NonCharacterCaster(), spell);
    }

    /// <summary>
    /// A spell described in the current language, its values filled in as the caster casts it.
    /// </summary>
    public static string GetFullSpellDescription(ISpellCaster caster, SpellDefinition spell)
    {
        if (spell == null)
        {
            return "-";
        }
        string format = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(GetSpellDescription(spell.ID));
        return SpellFormatter.GetSpellDescription(caster, spell, format);
    }

    public static string GetSpellCardName(string spellCardId)
    {
        return $"SPELLCARD_{spellCardId.ToUpperInvariant()}_NAME";
    }

    public static string GetSpellCardDescription(string spellCardId)
    {
        return $"SPELLCARD_{spellCardId.ToUpperInvariant()}_DESCRIPTION";
    }
}

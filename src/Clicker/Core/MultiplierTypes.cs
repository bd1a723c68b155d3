namespace Clicker.Core
{
    /// <summary>
    /// Where a multiplier comes from and when it applies: Spell, Trophy and Wheel apply both online
    /// and offline, OnlyOnline and OnlyOffline mark a multiplier for one of the two.
    /// </summary>
    [System.Flags]
    public enum MultiplierTypes
    {
        None = 0,
        Spell = 1 << 0,
        Trophy = 1 << 1,
        Wheel = 1 << 2,
        OnlyOnline = 1 << 3,
        OnlyOffline = 1 << 4,

        OnlineSpellOrTrophy = Spell | Trophy | OnlyOnline,
        AllOnline = Spell | Trophy | Wheel | OnlyOnline,
        AllOffline = Spell | Trophy | Wheel | OnlyOffline
    }
}

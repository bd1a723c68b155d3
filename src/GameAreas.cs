/// <summary>
/// The parts of the game that can be locked, unlocked or badged; Base is the dungeon view itself.
/// </summary>
public enum GameAreas
{
    Base,
    DailyLogin,
    BasicPresents,
    IVIPresents,
    IVIWheel,
    IAPStore,
    PvERaids,
    PvPRaids
}

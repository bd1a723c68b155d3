/// <summary>
/// The music tracks MusicDatabase holds; NotPlaying stands for no track.
/// </summary>
public enum MusicKey
{
    NotPlaying = 0,
    Dungeon,
    PvP,
}

/// <summary>
/// The player MusicController makes for the dungeon's music while the PSA system is enabled; it
/// plays as any MusicPlayer does.
/// </summary>
public class DungeonMusicPlayer : MusicPlayer
{
}

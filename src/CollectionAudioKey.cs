/// <summary>
/// The sounds a monster, trap or spell card has in CollectionSoundManager.
/// </summary>
public enum CollectionAudioKey
{
    Attack,
    Poke,
    Hit,
}

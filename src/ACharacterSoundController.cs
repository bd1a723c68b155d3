using UnityEngine;

/// <summary>
/// The sounds of one character on a raid, played through CollectionSoundManager; each kind of
/// character says which of its sounds its attack and a poke play.
/// </summary>
public abstract class ACharacterSoundController : MonoBehaviour
{
    protected CollectionSoundManager m_characterSoundManager;

    public virtual void Initialize(RaidCharacter character)
    {
        m_characterSoundManager = ManagerCollection.Get<CollectionSoundManager>();
    }

    public abstract AudioSource PlayAttackSound(AudioSource source);

    public abstract AudioSource PlayPokeSound(AudioSource source = null);

    public AudioSource PlaySoundAtPoint(CollectionAudioKey key, Character character, Vector3 position)
    {
        return m_characterSoundManager.PlaySoundAtPoint(key, character, position);
    }
}

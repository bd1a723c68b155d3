using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the sounds of monsters, traps and spell cards: each collectable id has a clip group for
/// each CollectionAudioKey it makes a sound for, played on SoundManager's sources. An id or key
/// without a group plays nothing.
/// </summary>
public class CollectionSoundManager : MonoBehaviour, IInitialised
{
    [Serializable]
    public class CollectableSound
    {
        public string Id;
        public CollectionAudioKey Key;
        public AudioDatabase.SFXClipGroup Sounds;
    }

    [SerializeField]
    private List<CollectableSound> m_sounds = new List<CollectableSound>();

    private SoundManager m_soundManager;

    public void Initialise()
    {
        m_soundManager = ManagerCollection.Get<SoundManager>();
    }

    /// <summary>
    /// Plays on the given source; without one, where the controller's character stands, or else on
    /// a free source.
    /// </summary>
    public AudioSource PlaySound(CollectionAudioKey key, ICollectable collectable, ACharacterSoundController controller = null, AudioSource source = null)
    {
        if (source == null && controller != null)
        {
            return PlaySoundAtPoint(key, collectable.Id, controller.transform.position);
        }
        AudioDatabase.SFXClipGroup group = Find(collectable.Id, key);
        return group == null ? null : m_soundManager.PlaySound(m_soundManager.GetRandomSound(group), group.Mixer, source);
    }

    /// <summary>
    /// On the poke sources: while one plays, another plays only with canPlayMultiple, unless
    /// interrupt stops those playing first.
    /// </summary>
    public AudioSource PlayPokeSound(ICollectable collectable, CollectionAudioKey key, bool canPlayMultiple = false, bool interrupt = false)
    {
        return PlayPokeSound(collectable.Id, key, canPlayMultiple, interrupt);
    }

    public AudioSource PlayPokeSound(Character character, CollectionAudioKey key, bool canPlayMultiple = false, bool interrupt = false)
    {
        return PlayPokeSound(character.Definition.ID, key, canPlayMultiple, interrupt);
    }

    public AudioSource PlaySoundAtPoint(CollectionAudioKey key, Character character, Vector3 position)
    {
        return PlaySoundAtPoint(key, character.Definition.ID, position);
    }

    private AudioSource PlayPokeSound(string id, CollectionAudioKey key, bool canPlayMultiple, bool interrupt)
    {
        AudioDatabase.SFXClipGroup group = Find(id, key);
        if (group == null)
        {
            return null;
        }
        if (interrupt)
        {
            m_soundManager.StopAllPokeSounds();
        }
        return m_soundManager.PlayPokeSound(m_soundManager.GetRandomSound(group), group.Mixer, canPlayMultiple);
    }

    private AudioSource PlaySoundAtPoint(CollectionAudioKey key, string id, Vector3 position)
    {
        AudioDatabase.SFXClipGroup group = Find(id, key);
        if (group == null)
        {
            return null;
        }
        SoundManager.PlaySoundAtPoint point = m_soundManager.Get3DAudioSource();
        point.WorldObject.transform.position = position;
        return m_soundManager.PlaySound(m_soundManager.GetRandomSound(group), group.Mixer, point.Source);
    }

    private AudioDatabase.SFXClipGroup Find(string id, CollectionAudioKey key)
    {
        for (int i = 0; i < m_sounds.Count; i++)
        {
            if (m_sounds[i].Id == id && m_sounds[i].Key == key)
            {
                return m_sounds[i].Sounds;
            }
        }
        return null;
    }
}

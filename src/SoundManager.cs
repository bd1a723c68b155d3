/*
 * Plays sound effects through pools of AudioSource components, choosing clips by key from an audio
 * database with weighted random picks. Initialise must run first to fetch the audio manager; until
 * then CanPlaySounds is false and only alwaysPlay requests make sound. Keyed requests resolve a
 * clip and mixer, then go through PlaySound, which reuses, finds or creates a source. Separate
 * pools serve positioned 3D sounds and character poke sounds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour, IInitialised
{
	[SerializeField] private AudioMixerGroup m_defaultMixer;
	[SerializeField] private AudioDatabase m_database;

	public bool CanPlaySounds {
		get { return m_audioManager != null && m_audioManager.IsLoaded && !m_audioManager.SoundsMuted; }
	}

	private AudioManager m_audioManager;

	private List<AudioSource> m_audioSourcePool = new List<AudioSource>();
	/// <summary>
	/// Sources passed to StopSound(AudioSource); GetAudioSource() will not reuse them and
	/// ClearSounds stops them.
	/// </summary>
	private List<AudioSource> m_fadingSources = new List<AudioSource>();

	/// <summary>
	/// Pairs a pooled 3D source with the GameObject that carries it, so moving WorldObject moves
	/// where the sound is heard.
	/// </summary>
	public struct PlaySoundAtPoint
	{
		public GameObject WorldObject;
		public AudioSource Source;
	}

	private List<PlaySoundAtPoint> m_3dAudioSourcePool = new List<PlaySoundAtPoint>();

	private List<AudioSource> m_characterPokeSources = new List<AudioSource>();
	private List<AudioSource> m_listCache = new List<AudioSource>();

	public void Initialise()
	{
		m_audioManager = ManagerCollection.Get<AudioManager>();
	}

	public void Shutdown()
	{
	}

	public AudioSource PlaySoundType(SFXAudioKey type, AudioSource source = null, AudioMixerGroup mixer = null, bool overridePrevious = false, bool doLoop = false, bool alwaysPlay = false)
	{
		// alwaysPlay bypasses the loaded/muted gate, but a None key never plays.
		if (type == SFXAudioKey.None || !alwaysPlay && !CanPlaySounds)
			return null;

		if (m_audioSourcePool != null || source != null)
		{
			AudioDatabase.SFXClipGroup clipGroup = m_database.Find(type);

			if (clipGroup != null)
			{
				AudioClip sndClip = GetRandomSound(clipGroup);
				AudioMixerGroup sndMixer = (mixer != null) ? mixer : clipGroup.Mixer;
				return PlaySound(sndClip, sndMixer, source, overridePrevious, doLoop, alwaysPlay);
			}
		}

		return null;
	}

	public AudioSource PlaySound(AudioClip sound, AudioMixerGroup mixer, AudioSource audio = null, bool overridePrevious = false, bool doLoop = false, bool alwaysPlay = false)
	{
		if (sound == null || (!alwaysPlay && !CanPlaySounds))
			return null;

		if (audio == null)
		{
			// With overridePrevious, a pooled source already playing this same clip is reused
			// instead of taking another source.
			if (overridePrevious)
			{
				audio = FindAudioSource(sound);
			}
		}

		//Try and find a free one
		if (audio == null)
		{
			// The loop does not stop at the first match, so the last idle source in the pool is
			// chosen.
			for (int i = 0; i < m_audioSourcePool.Count; i++)
			{
				if (!m_audioSourcePool[i].isPlaying)
				{
					audio = m_audioSourcePool[i];
				}
			}

			//didnt find one so make one.
			if (audio == null)
			{
				// Sources added here keep AudioSource defaults rather than the settings
				// CreateNewAudioSource applies.
				audio = gameObject.AddComponent<AudioSource>();
				m_audioSourcePool.Add(audio);
			}
		}

		//Start the sound
		audio.pitch = 1f;

		audio.clip = sound;
		audio.loop = doLoop;
		audio.outputAudioMixerGroup = (mixer != null) ? mixer : m_defaultMixer; ;

		// Looping sounds use Play, which needs an active object; on an inactive one, playOnAwake
		// makes it start when the object is enabled. One-shots go through PlayOneShot with the
		// assigned clip.
		if (audio.loop)
		{
			if (audio.gameObject.activeInHierarchy)
				audio.Play();
			else
				audio.playOnAwake = true;
		}
		else
		{
			audio.PlayOneShot(audio.clip);
		}

		return audio;
	}

	private bool CanHearAudioSource(AudioSource audio)
	{
		if (m_audioManager.AudioListener == null)
			return false;

		if (audio.spatialBlend > 0)
		{
			// Example: a source 10 units from the listener gives distanceSqr 100 and rolloff
			// 100^-0.602 ≈ 0.0625, above zero; a 2D source with spatialBlend 0 counts as audible
			// whenever a listener exists.
			float distanceSqr = (audio.transform.position - m_audioManager.AudioListener.transform.position).sqrMagnitude;
			//Copied from 3d rolloff
			float rolloff = Mathf.Pow(distanceSqr, -0.602f);

			return rolloff > 0f;
		}
		return true;
	}

	private AudioSource FindAudioSource(AudioClip sound)
	{
		for (int i = 0; i < m_audioSourcePool.Count; i++)
		{
			if (m_audioSourcePool[i].isPlaying && m_audioSourcePool[i].clip == sound)
				return m_audioSourcePool[i];
		}

		return null;
	}

	private AudioSource GetAudioSource()
	{
		for (int i = 0; i < m_audioSourcePool.Count; i++)
		{
			// Idle sources handed to StopSound are skipped so a fading source is not reassigned;
			// when none qualifies, a freshly configured source joins the pool.
			if (!m_audioSourcePool[i].isPlaying && !m_fadingSources.Contains(m_audioSourcePool[i]))
				return m_audioSourcePool[i];
		}

		AudioSource newSource = CreateNewAudioSource();
		m_audioSourcePool.Add(newSource);
		return newSource;
	}

	private AudioSource CreateNewAudioSource()
	{
		AudioSource newSource = gameObject.AddComponent<AudioSource>();
		newSource.playOnAwake = false;
		newSource.outputAudioMixerGroup = m_defaultMixer;
		return newSource;
	}

	public AudioSource Play3DSoundType(SFXAudioKey type, AudioSource source, bool overridePrevious = false, bool doLoop = false)
	{
		// A None key hands back the caller's source unchanged, while the positional overload
		// returns null.
		if (type == SFXAudioKey.None)
			return source;

		if (source == null)
			source = Get3DAudioSource().Source;

		if (source != null)
		{
			AudioDatabase.SFXClipGroup clipGroup = m_database.Find(type);

			if (clipGroup != null)
			{
				AudioClip sndClip = GetRandomSound(clipGroup);
				AudioMixerGroup sndMixer = clipGroup.Mixer;
				// No alwaysPlay is passed, so 3D sounds obey CanPlaySounds.
				return PlaySound(sndClip, sndMixer, source, overridePrevious, doLoop);
			}
		}

		return null;
	}

	public AudioSource Play3DSoundType(SFXAudioKey type, Vector3 worldPositon, bool overridePrevious = false, bool doLoop = false)
	{
		if (type == SFXAudioKey.None)
			return null;

		AudioDatabase.SFXClipGroup clipGroup = m_database.Find(type);

		if (clipGroup == null)
			return null;

		PlaySoundAtPoint source = Get3DAudioSource();
		// The struct holds references, so moving its WorldObject moves the pooled source even
		// though the struct itself is a copy.
		source.WorldObject.transform.position = worldPositon;

		AudioClip sndClip = GetRandomSound(clipGroup);
		AudioMixerGroup sndMixer = clipGroup.Mixer;

		return PlaySound(sndClip, sndMixer, source.Source, overridePrevious, doLoop);
	}

	public PlaySoundAtPoint Get3DAudioSource()
	{
		// Reuse the first idle 3D source; otherwise build a child object set for fully spatial
		// logarithmic falloff out to 600 units with no doppler shift.
		for (int i = 0; i < m_3dAudioSourcePool.Count; i++)
		{
			PlaySoundAtPoint source = m_3dAudioSourcePool[i];
			if (!source.Source.isPlaying)
				return m_3dAudioSourcePool[i];
		}

		GameObject go = new GameObject("3DSound");
		go.transform.parent = transform;
		AudioSource newSource = go.AddComponent<AudioSource>();
		newSource.outputAudioMixerGroup = m_defaultMixer;
		newSource.rolloffMode = AudioRolloffMode.Logarithmic;
		newSource.maxDistance = 600f;
		newSource.spatialBlend = 1f;
		newSource.dopplerLevel = 0f;
		newSource.playOnAwake = false;

		PlaySoundAtPoint newSoundAtPoint = new PlaySoundAtPoint();
		newSoundAtPoint.Source = newSource;
		newSoundAtPoint.WorldObject = go;
		m_3dAudioSourcePool.Add(newSoundAtPoint);
		return newSoundAtPoint;
	}

	public void StopSound(SFXAudioKey value, float fadeTime = 0.0f)
	{
		AudioDatabase.SFXClipGroup clipGroup = m_database.Find(value);
		if (clipGroup == null)
			return;

		List<AudioSource> sources = GetAudioSource(clipGroup);
		for (int i = 0; i < sources.Count; i++)
		{
			// Any nonzero fadeTime routes each source to StopSound(AudioSource); the duration
			// itself is not passed along.
			if (fadeTime == 0.0f)
			{
				sources[i].Stop();
			}
			else
			{
				StopSound(sources[i]);
			}
		}
	}

	public void StopSound(AudioSource audioSource)
	{
		m_fadingSources.Add(audioSource);
	}

	public void ClearSounds()
	{
		if (m_fadingSources != null)
		{
			// Fading sources are stopped first, then every 2D pool source; 3D and poke sources are
			// left as they are.
			for (int i = 0; i < m_fadingSources.Count; i++)
				m_fadingSources[i].Stop();
		}

		if (m_audioSourcePool != null)
		{
			for (int i = 0; i < m_audioSourcePool.Count; i++)
				m_audioSourcePool[i].Stop();
		}
	}

	/// <summary>
	/// Picks a weighted clip entry and counts its plays; once an entry passes PlayCountThreashold,
	/// every entry's count resets to zero. A null pick yields a null clip, which PlaySound refuses.
	/// </summary>
	public AudioClip GetRandomSound(AudioDatabase.SFXClipGroup group)
	{
		var clipPair = WeightUtil.GetRandom(group.ClipList);
		if (clipPair == null)
			return null;

		clipPair.PlayCount++;
		if (clipPair.PlayCount > AudioDatabase.SFXClipGroup.PlayCountThreashold)
		{
			for (int i = group.ClipList.Count - 1; i >= 0; i--)
				group.ClipList[i].PlayCount = 0;
		}

		return clipPair.Clip;
	}

	/**
	 * Poke sounds functions
	 **/

	public AudioSource PlayPokeSound(SFXAudioKey key, AudioMixerGroup mixerGroup = null, bool canPlayMultiple = false)
	{
		// Only an idle source is used, so without canPlayMultiple a poke while the shared source
		// is busy returns null instead of interrupting.
		AudioSource charSource = GetCharacterPokeAudioSource(canPlayMultiple);
		if (charSource != null && !charSource.isPlaying)
		{
			return PlaySoundType(key, charSource, mixerGroup);
		}
		return null;
	}

	public AudioSource PlayPokeSound(AudioClip sound, AudioMixerGroup mixerGroup = null, bool canPlayMultiple = false)
	{
		AudioSource charSource = GetCharacterPokeAudioSource(canPlayMultiple);
		if (charSource != null && !charSource.isPlaying)
		{
			return PlaySound(sound, mixerGroup, charSource);
		}
		return null;
	}

	public List<AudioSource> GetAudioSource(AudioDatabase.SFXClipGroup group)
	{
		// Cleared on every call, so a caller must finish with the returned list before calling
		// again.
		m_listCache.Clear();

		for (int i = 0; i < m_audioSourcePool.Count; i++)
		{
			for (int j = 0; j < group.ClipList.Count; j++)
			{
				AudioClip clip = group.ClipList[j].Clip;
				// A source is listed once per matching clip entry, so a group with duplicated
				// clips lists it repeatedly.
				if (m_audioSourcePool[i].clip == clip && m_audioSourcePool[i].isPlaying)
					m_listCache.Add(m_audioSourcePool[i]);
			}
		}

		return m_listCache;
	}

	public void StopAllPokeSounds()
	{
		for (int i = 0; i < m_characterPokeSources.Count; ++i)
		{
			m_characterPokeSources[i].Stop();
		}
	}

	private AudioSource GetCharacterPokeAudioSource(bool canPlayMultiple)
	{
		AudioSource charSource = null;
		// The first poke source is the default; extra ones are created only when canPlayMultiple
		// is set and every existing one is playing.
		if (m_characterPokeSources.Count == 0)
		{
			charSource = CreateNewAudioSource();
			m_characterPokeSources.Add(charSource);
		}
		else
			charSource = m_characterPokeSources[0];

		if (charSource.isPlaying)
		{
			if (canPlayMultiple)
			{
				for (int i = 1; i < m_characterPokeSources.Count; ++i)
				{
					if (!m_characterPokeSources[i].isPlaying)
					{
						charSource = m_characterPokeSources[i];
						break;
					}
				}
				if (charSource.isPlaying)
				{
					charSource = CreateNewAudioSource();
					m_characterPokeSources.Add(charSource);
				}
			}
		}
		return charSource;
	}
}

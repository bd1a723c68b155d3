using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Owns the mixer's volume controls (master, music, sound effects, dungeon master) and the listener
/// the game is heard through; the players' levels and mutes are kept in PlayerPrefs.
/// </summary>
public class AudioManager : MonoBehaviour, IProfileDelegate
{
    [SerializeField]
    private AudioMixer m_mixer;

    private VolumeControl[] m_volumeControls;

    private AudioListener m_audioListener;

    /// <summary>
    /// True once the saved levels and mutes are on the mixer.
    /// </summary>
    public bool IsLoaded { get; private set; }

    public bool MusicMuted { get { return GetVolumeControl(VolumeControl.Channel.Music).GetMute(); } }

    public bool SoundsMuted { get { return GetVolumeControl(VolumeControl.Channel.SFX).GetMute(); } }

    public AudioListener AudioListener { get { return m_audioListener; } }

    void Awake()
    {
        m_audioListener = gameObject.AddComponent<AudioListener>();
        m_volumeControls = new VolumeControl[(int)VolumeControl.Channel.MAX];
        for (int i = 0; i < m_volumeControls.Length; i++)
        {
            m_volumeControls[i] = new VolumeControl((VolumeControl.Channel)i, m_mixer);
        }
    }

    public VolumeControl GetVolumeControl(VolumeControl.Channel channel)
    {
        return m_volumeControls[(int)channel];
    }

    public void SaveProfile()
    {
        for (int i = 0; i < m_volumeControls.Length; i++)
        {
            m_volumeControls[i].SaveProfile();
        }
        PlayerPrefs.Save();
    }

    public void LoadProfile()
    {
        for (int i = 0; i < m_volumeControls.Length; i++)
        {
            m_volumeControls[i].LoadProfile();
        }
        IsLoaded = true;
    }

    public void PostLoadProfile()
    {
        for (int i = 0; i < m_volumeControls.Length; i++)
        {
            m_volumeControls[i].PostLoadProfile();
        }
    }
}

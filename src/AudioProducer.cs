using UnityEngine;

/// <summary>
/// The sound effects of one object in the world (a room, a courier, its box), played on its own
/// source so they can be muted while it is out of view and stopped when it is reused.
/// </summary>
public class AudioProducer : MonoBehaviour
{
    [SerializeField]
    private AudioSource m_audioSource;

    private bool m_soundsEnabled = true;

    /// <summary>Whether PlaySound plays anything; what already plays goes on.</summary>
    public bool SoundsEnabled
    {
        get { return m_soundsEnabled; }
        set { m_soundsEnabled = value; }
    }

    public void StopAllSounds()
    {
        m_audioSource.Stop();
    }

    /// <summary>Silences the source; its sounds keep running so that UnMute picks them up.</summary>
    public void Mute()
    {
        m_audioSource.mute = true;
    }

    public void UnMute()
    {
        m_audioSource.mute = false;
    }
}

// Stand-in for the Unity engine's audio: AudioClip is a blank, silent placeholder with a length
// (one second unless its data gives m_Length); AudioSource holds what is set on it and plays on the
// simulated clock, so a clip that does not loop stops after its length; AudioMixer holds its
// exposed parameters. Nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        [SerializeField] private float m_Length = 1f;
        public float length { get { return m_Length; } }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private Audio.AudioMixerGroup m_OutputAudioMixerGroup;
        private bool m_Playing;
        private bool m_Paused;
        private float m_StartTime;
        private float m_PausedAt;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool mute { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }

        float Elapsed { get { return (m_Paused ? m_PausedAt : Time.time) - m_StartTime; } }

        /// <summary>Seconds into the clip, on the simulated clock.</summary>
        public float time
        {
            get
            {
                if (!m_Playing || m_Clip == null) return 0f;
                return m_Loop ? Mathf.Repeat(Elapsed, m_Clip.length) : Mathf.Min(Elapsed, m_Clip.length);
            }
        }
        public bool isPlaying
        {
            get { return m_Playing && !m_Paused && m_Clip != null && (m_Loop || Elapsed < m_Clip.length); }
        }

        void Awake() { if (m_PlayOnAwake && m_Clip != null) Play(); }

        public void Play() { m_Playing = true; m_Paused = false; m_StartTime = Time.time; }
        /// <summary>A one-shot plays over whatever the source plays and changes none of its state.</summary>
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() { m_Playing = false; m_Paused = false; }
        public void Pause() { if (m_Paused) return; m_Paused = true; m_PausedAt = Time.time; }
        public void UnPause() { if (!m_Paused) return; m_Paused = false; m_StartTime += Time.time - m_PausedAt; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { m_Values[name] = value; return true; }
        /// <summary>An exposed parameter not set yet reads 0 (decibels: full volume).</summary>
        public bool GetFloat(string name, out float value) { m_Values.TryGetValue(name, out value); return true; }
    }

    public class AudioMixerGroup : Object { }
}

// Stand-in for the Unity engine's audio: AudioClip is a blank, silent placeholder with a length;
// AudioSource holds what is set on it and plays on the simulated clock (a clip that does not loop
// stops after its length); AudioMixer holds its exposed parameters. Nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] private float m_Length = 1f;
        public float length { get { return m_Length; } }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private Audio.AudioMixerGroup m_OutputAudioMixerGroup;
        private bool m_Playing;
        private bool m_Paused;
        private float m_StartTime;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float pitch { get; set; } = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }

        /// <summary>Seconds into the clip, on the simulated clock.</summary>
        public float time
        {
            get { return m_Playing && m_Clip != null ? (m_Loop ? Mathf.Repeat(Time.time - m_StartTime, m_Clip.length) : Mathf.Min(Time.time - m_StartTime, m_Clip.length)) : 0f; }
            set { m_StartTime = Time.time - value; }
        }
        public bool isPlaying
        {
            get { return m_Playing && !m_Paused && m_Clip != null && (m_Loop || Time.time - m_StartTime < m_Clip.length); }
        }

        void Awake() { if (m_PlayOnAwake && m_Clip != null) Play(); }

        public void Play() { m_Playing = true; m_Paused = false; m_StartTime = Time.time; }
        public void PlayDelayed(float delay) { Play(); m_StartTime += delay; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_Playing = false; m_Paused = false; }
        public void Pause() { m_Paused = true; }
        public void UnPause() { m_Paused = false; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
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
        public bool GetFloat(string name, out float value) { return m_Values.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return m_Values.Remove(name); }
        public AudioMixerGroup[] FindMatchingGroups(string subPath) { return new AudioMixerGroup[0]; }
    }

    public class AudioMixerGroup : Object
    {
        [SerializeField] private AudioMixer m_AudioMixer;
        public AudioMixer audioMixer { get { return m_AudioMixer; } }
    }
}

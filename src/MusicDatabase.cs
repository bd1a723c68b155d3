/*
 * A ScriptableObject asset that stores, for each MusicKey, an intro clip, lyric and instrumental
 * clip lists, keys it overrides, playback flags, fade timings and a mixer group. Find does a
 * linear search and returns the first entry with a matching key, or null. Clip entries expose
 * their weight and a per-session play count through IWeighted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "MusicDatabase", menuName = "VALVANIA/Database/MusicDatabase")]
public class MusicDatabase : ScriptableObject
{
    [Serializable]
    public class FadeClipData
    {
        public float FadeIntroInTime;
        public float FadeIntroOutTime;
        public float FadeInTime;
        public float FadeOutTime;
    }

    [Serializable]
    public class MusicClipData : IWeighted
    {
        public AudioClip Clip;
        public int Weight = 10;

        [NonSerialized]
        public ushort PlayCount = 0;

        public MusicClipData() {}

        /// <summary>
        /// Copies the clip and weight only; the copy's PlayCount starts at 0.
        /// </summary>
        public MusicClipData(MusicClipData pair) {
            Clip = pair.Clip;
            Weight = pair.Weight;
        }

        public int ItemWeight()
        {
            return Weight;
        }

        public ushort ItemPlayCount()
        {
            return PlayCount;
        }
    }

    [Serializable]
    public class MusicTypeData
    {
        [NonSerialized]
        public static ushort PlayCountThreashold = 1000;

        public MusicKey Key;

        public MusicClipData IntroClip;

        public List<MusicClipData> ClipList;

        public List<MusicClipData> InstrumentalClipList;

        /// <summary>
        /// While a track of this type is current, requests for these keys are cached rather than
        /// played.
        /// </summary>
        public List<MusicKey> Overrides;

        public bool Loop = true;

        public bool FadeInFirstSong = true;

        /// <summary>
        /// When false, a muted player is stopped instead of playing on silently.
        /// </summary>
        public bool PlayInBackground = true;

        public FadeClipData FadeData = new FadeClipData();

        public AudioMixerGroup Mixer;
    }

    [FormerlySerializedAs("m_audioClips")]
    [SerializeField]
    private List<MusicTypeData> m_musicClips;

    public List<MusicTypeData> MusicClips {
        get {
            // Created on first access, so callers never see a null list.
            if(m_musicClips == null) {
                m_musicClips = new List<MusicTypeData>();
            }
            return m_musicClips;
        }
    }

    public MusicTypeData Find(MusicKey key)
    {
        for(int i=0;i< m_musicClips.Count;i++) {
            if(key == m_musicClips[i].Key) {
                return m_musicClips[i];
            }
        }
        return null;
    }
}

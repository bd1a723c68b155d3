using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The sound effects: for each SFXAudioKey a group of clips, one picked by weight each time it plays.
/// </summary>
public class AudioDatabase : ScriptableObject
{
    [Serializable]
    public class SFXClipGroup
    {
        /// <summary>
        /// Once a clip's play count passes this value, every clip in the group is reset to 0.
        /// </summary>
        [NonSerialized]
        public static ushort PlayCountThreashold = 1000;

        public SFXAudioKey Key;

        public List<MusicDatabase.MusicClipData> ClipList;

        public AudioMixerGroup Mixer;
    }

    [SerializeField]
    private List<SFXClipGroup> m_clipGroups = new List<SFXClipGroup>();

    /// <summary>
    /// Null for a key with no group.
    /// </summary>
    public SFXClipGroup Find(SFXAudioKey key)
    {
        for (int i = 0; i < m_clipGroups.Count; i++)
        {
            if (m_clipGroups[i].Key == key)
            {
                return m_clipGroups[i];
            }
        }
        return null;
    }
}

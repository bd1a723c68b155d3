using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chooses the music for what is on screen: a popup or section with a row in m_popupMusic plays its
/// track when it opens, and the one under it plays again when it closes (PopupType.None is the
/// dungeon itself); a popup without a row leaves the music as it is.
/// </summary>
public class MusicManager : MonoBehaviour, IInitialised
{
    /// <summary>
    /// Reasons for pausing the music, kept as bits by MusicController: it stays paused while any
    /// is set.
    /// </summary>
    [Flags]
    public enum PauseType
    {
        ApplicationFocus = 1 << 0,
    }

    [Serializable]
    public class PopupMusic
    {
        public PopupType Popup;
        public MusicKey Music;
    }

    [SerializeField]
    private List<PopupMusic> m_popupMusic = new List<PopupMusic>();

    private MusicController m_musicController;

    private SceneTransitionManager m_sceneManager;

    public void Initialise()
    {
        m_musicController = ManagerCollection.Get<MusicController>();
        m_sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        ManagerCollection.Get<AudioManager>().GetVolumeControl(VolumeControl.Channel.Music).OnMuteChanged += MusicMuteChanged;
        m_sceneManager.OnPopupShown += PopupOpened;
        m_sceneManager.OnSectionEntered += PopupOpened;
        m_sceneManager.OnPopupClosed += PopupClosed;
        m_sceneManager.OnSectionExited += PopupClosed;
        PopupOpened(m_sceneManager.CurrentPopupOrSectionType);
    }

    public void PopupOpened(PopupType type)
    {
        for (int i = 0; i < m_popupMusic.Count; i++)
        {
            if (m_popupMusic[i].Popup == type)
            {
                m_musicController.PlayMusic(m_popupMusic[i].Music);
                return;
            }
        }
    }

    private void PopupClosed(PopupType type)
    {
        PopupOpened(m_sceneManager.CurrentPopupOrSectionType);
    }

    /// <summary>
    /// Muting stops the current track and keeps the screen's track, which plays again once the
    /// music is unmuted.
    /// </summary>
    private void MusicMuteChanged(bool isMuted)
    {
        if (isMuted)
        {
            m_musicController.MuteMusic();
            m_musicController.StopCurrentSong();
            PopupOpened(m_sceneManager.CurrentPopupOrSectionType);
        }
        m_musicController.MusicMuteChanged(isMuted);
    }
}

/*
 * Plays one music type's clips on a single AudioSource, driven each frame by a small state
 * machine. Fades move volume linearly between 0 and 1, using FadeData times, or the controller's
 * TrackSwapTime while muting or unmuting. Playback starts with the intro clip if one is set, then
 * plays tracks picked from the list chosen by the controller. When a clip ends, SongFinished
 * starts the next one; if nothing is playing, it resets and raises OnMusicFinishedPlaying, which
 * MusicController listens to. Initialize must be called before use, since Update and the fade
 * times read its data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    public enum FadeState
    {
        None,
        FadeIn,
        FadeOut
    }

    public enum PlayerState
    {
        None,
        Playing,
        Fading,
        Muting,
        Muted,
    }

    public enum SongType
    {
        None,
        Intro,
        Standared
    }

    [SerializeField]
    private AudioSource m_audioSource;

    private MusicDatabase.MusicTypeData m_data;

    private MusicDatabase.MusicClipData m_currentTrack;

    protected MusicController m_controller;

    protected PlayerState m_currentState = PlayerState.None;

    private FadeState m_fadeState = FadeState.None;

    private SongType m_songType = SongType.None;

    private float m_fadeDelta;

    private bool m_isPaused = false;

    private bool m_reportedFinishedSong = false;

    private List<MusicDatabase.MusicClipData> m_musicTracks;

    public event Action<MusicPlayer> OnMusicFinishedPlaying = delegate {};

    public MusicDatabase.MusicTypeData Data { get { return m_data; } }

    public bool IsPaused { get { return m_isPaused; } }

    /// <summary>
    /// Every state but None counts, so muted players still count as playing.
    /// </summary>
    public virtual bool IsPlaying { get { return CurrentState != PlayerState.None; } }

    public bool IsMuted { get { return CurrentState == PlayerState.Muted; } }

    public bool IsVolumeMuted { get { return m_audioSource.volume == 0; } }

    public PlayerState CurrentState { get { return m_currentState; } protected set { m_currentState = value; } }

    public FadeState CurrentFadeState { get { return m_fadeState; } protected set { m_fadeState = value; } }

    private void Awake()
    {
        ResetPlayer();
    }

    public void Initialize(MusicDatabase.MusicTypeData data, MusicController controller)
    {
        m_data = data;
        m_controller = controller;
        m_audioSource.outputAudioMixerGroup = data.Mixer;
        m_musicTracks = m_controller.GetMusicData(data);
        ResetPlayer();
    }

    private void ResetPlayer()
    {
        m_reportedFinishedSong = false;
        CurrentState = PlayerState.None;
        CurrentFadeState = FadeState.None;
        m_songType = SongType.None;
        m_audioSource.volume = 0;
        m_audioSource.loop = false;
        m_audioSource.Stop();
    }

    private void Update()
    {
        // A paused source is not playing, so skipping here keeps a pause from being taken as the
        // end of a song.
        if(m_isPaused && !m_audioSource.isPlaying) {
            return;
        }

        switch(CurrentState) {

            case PlayerState.Muted: {
                // With PlayInBackground off, a muted player is stopped and its state set to None,
                // so it no longer counts as playing.
                if(!m_data.PlayInBackground) {
                    ResetPlayer();
                }
                else {
                    CheckSongFinished();
                }
                break;
            }
            case PlayerState.Fading:
            case PlayerState.Muting: {

                UpdateVolume();

                if(m_audioSource.volume == 1) {
                    CurrentState = PlayerState.Playing;
                }
                else if(m_audioSource.volume == 0){
                    // A fade-out inside a track returns to Playing at volume 0; only a mute
                    // request ends in Muted.
                    CurrentState = CurrentState == PlayerState.Muting ? PlayerState.Muted : PlayerState.Playing;
                }

                CheckSongFinished();

                break;
            }
            case PlayerState.Playing: {
                RefreshFadeState();

                CheckSongFinished();

                break;
            }
        }
    }

    private void RefreshFadeState()
    {
        if(m_audioSource.isPlaying && CurrentState == PlayerState.Playing) {

            var fadeInTime = CurrentFadeInTime();
            var fadeOutTime = CurrentFadeOutTime();

            // Example: FadeInTime 3, clip time 1 s, volume 0.2 starts a fade-in. With FadeOutTime
            // 4 and a 120 s clip, a fade-out starts from 116 s onward.
            if(fadeInTime > 0 && m_audioSource.time < fadeInTime && m_audioSource.volume < 1) {
                CurrentState = PlayerState.Fading;
                CurrentFadeState = FadeState.FadeIn;
                m_fadeDelta = Mathf.Max(0, m_fadeDelta);
            }
            else if(fadeOutTime > 0 && m_audioSource.volume > 0 && m_audioSource.time >= m_audioSource.clip.length - fadeOutTime) {
                CurrentState = PlayerState.Fading;
                CurrentFadeState = FadeState.FadeOut;
                m_fadeDelta = Mathf.Max(0, m_fadeDelta);
            }
        }
    }

    private void CheckSongFinished()
    {
        // AudioListener.pause also stops playback, so it is excluded to avoid a false finish.
        if(!m_isPaused && !m_audioSource.isPlaying && !AudioListener.pause && !m_reportedFinishedSong) {
            m_reportedFinishedSong = true;
            SongFinished();
        }
    }

    protected virtual void SongFinished()
    {
        if(m_songType == SongType.Intro) {
            m_songType = SongType.Standared;
        }

        // A looping source never reports an end, so a new clip is only picked for a non-looping
        // one.
        if(Data.Loop && !m_audioSource.loop) {
            PlayRandomSong();
        }

        // With a single standard track, the source loops it, so no further finish events arrive.
        if(m_songType == SongType.Standared && Data.Loop && m_musicTracks.Count == 1) {
            m_audioSource.loop = Data.Loop;
        }

        m_reportedFinishedSong = false;

        // Nothing new started, for example when Loop is off, so the player resets and notifies the
        // controller.
        if(!m_audioSource.isPlaying) {
            ResetPlayer();

            OnMusicFinishedPlaying(this);
        }
    }

    private void UpdateVolume()
    {
        if(CurrentFadeState == FadeState.None) {
            return; 
        }

        // Progress builds across frames. If fadeTime is 0, the first frame reaches it and the
        // volume snaps to its end value.
        m_fadeDelta += Time.deltaTime;

        if(CurrentFadeState == FadeState.FadeIn) {
            float fadeTime = CurrentFadeInTime();

            if(m_fadeDelta >= fadeTime) {
                m_audioSource.volume = 1;
                m_fadeDelta = 0;
                CurrentFadeState = FadeState.None;
            }
            else {
                // Example: fadeTime 2 and 0.5 s elapsed gives volume 0.25 on a fade-in, or 0.75 on
                // a fade-out.
                m_audioSource.volume = m_fadeDelta / fadeTime;
            }
        }
        else if(CurrentFadeState == FadeState.FadeOut) {
            float fadeTime = CurrentFadeOutTime();

            if(m_fadeDelta >= fadeTime) {
                m_audioSource.volume = 0;
                m_fadeDelta = 0;
                CurrentFadeState = FadeState.None;
            }
            else {
                m_audioSource.volume = 1 - (m_fadeDelta / fadeTime);
            }
        }
    }

    public void PlayRandomSong()
    {
        if(m_audioSource == null) {
            Debug.Log("No AudioSource for MusicPlayer " + m_data.Key);
            return;
        }

        // The intro plays only on the first call, when an intro clip is set; after SongFinished
        // marks it done, tracks come from the list.
        if(m_songType == SongType.Standared || (m_songType == SongType.None && m_data.IntroClip.Clip == null)) {
            m_currentTrack = m_musicTracks.GetRandom();
            m_songType = SongType.Standared;

            m_currentTrack.PlayCount++;
            if(m_currentTrack.PlayCount > MusicDatabase.MusicTypeData.PlayCountThreashold) {
                for(int i=m_musicTracks.Count - 1;i>=0;i--) {
                    m_musicTracks[i].PlayCount = 0;
                }
            }
        }
        else {
            m_currentTrack = m_data.IntroClip;
            m_songType = SongType.Intro;
        }

        m_audioSource.clip = m_currentTrack.Clip;
        // Only the clip changes here; state and volume are left to the controller's UnMute or
        // UnMuteNow.
        m_audioSource.Play();
    }

    private void FadeOut()
    {
        CurrentState = PlayerState.Fading;
        CurrentFadeState = FadeState.FadeOut;
    }

    private void FadeIn()
    {
        CurrentState = PlayerState.Fading;
        CurrentFadeState = FadeState.FadeIn;
    }

    public void Mute()
    {
        // Already silent or already fading out, so the running fade is kept.
        if(CurrentState == PlayerState.Muted || CurrentFadeState == FadeState.FadeOut) {
            return; 
        }

        CurrentState = PlayerState.Muting;

        if(CurrentFadeState == FadeState.FadeIn) {
            // CurrentState is already Muting, so both times are TrackSwapTime. Example: with 2,
            // reversing 0.5 s into a fade-in (volume 0.25) sets delta to 1.5, and the fade-out
            // starts at 1 - 1.5/2 = 0.25.
            m_fadeDelta = Mathf.Clamp(CurrentFadeInTime() - m_fadeDelta, 0, CurrentFadeOutTime());
        }
        CurrentFadeState = FadeState.FadeOut;
    }

    public void UnMute()
    {
        if(CurrentState == PlayerState.Playing || CurrentFadeState == FadeState.FadeIn) {
            return;
        }

        // A freshly reset player must start its fade-in from silence.
        if(CurrentState == PlayerState.None) {
            m_audioSource.volume = 0;
        }

        // Muting makes the fade-in use TrackSwapTime; Update switches to Playing when volume
        // reaches 1.
        CurrentState = PlayerState.Muting;
        if(CurrentFadeState == FadeState.FadeOut) {
            m_fadeDelta = Mathf.Clamp(CurrentFadeOutTime() - m_fadeDelta, 0, CurrentFadeInTime());
        }
        CurrentFadeState = FadeState.FadeIn;
    }

    public void UnMuteNow()
    {
        CurrentState = PlayerState.Playing;
        CurrentFadeState = FadeState.None;
        m_audioSource.volume = 1;
    }

    public void MuteNow()
    {
        m_audioSource.volume = 0;
        CurrentState = PlayerState.Muted;
        CurrentFadeState = FadeState.None;
    }

    public float CurrentFadeInTime()
    {
        // Track swaps use the controller's swap time, not the per-clip fade settings.
        if(CurrentState == PlayerState.Muting) {
            return m_controller.TrackSwapTime;
        }
        if(m_songType == SongType.Intro) {
            return m_data.FadeData.FadeIntroInTime;
        }

        return m_data.FadeData.FadeInTime;
    }

    public float CurrentFadeOutTime()
    {
        if(CurrentState == PlayerState.Muting) {
            return m_controller.TrackSwapTime;
        }

        if(m_songType == SongType.Intro) {
            return m_data.FadeData.FadeIntroOutTime;
        }

        return m_data.FadeData.FadeOutTime;
    }

    public void Pause()
    {
        m_audioSource.Pause();
        // Update skips frames and CheckSongFinished stays silent while this is set.
        m_isPaused = true;
    }

    public void UnPause()
    {
        m_audioSource.UnPause();
        m_isPaused = false;
    }

    public void Stop()
    {
        // Resets without raising OnMusicFinishedPlaying.
        ResetPlayer();
    }
}

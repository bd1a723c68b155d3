/*
 * Manages background music as a list of MusicPlayer instances, one per MusicKey, where the last
 * entry is the current track. PlayMusic either caches a request (audio unavailable, or the current
 * track overrides the key) or creates or moves the key's player to the end.
 * RefreshMusicPlayerState then fades in the last player, fades out recent ones and silences the
 * rest at once. When the current player finishes, the cached key plays, or else the previous
 * player in the list resumes. Pause sources are combined as bit flags. Initialise must run before
 * PlayMusic, since it fetches the managers the other methods read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MusicController : MonoBehaviour, IInitialised
{
    [SerializeField]
    private MusicPlayer m_musicPlayerTemplate;

    [SerializeField]
    private DungeonMusicPlayer m_dungeonMusicPlayerTemplate;

    [SerializeField]
    private MusicDatabase m_database;

    /// <summary>
    /// Counts the current player too. With the default of 2, only the one player directly below it
    /// fades out; older ones are muted at once.
    /// </summary>
    [SerializeField]
    private int m_maxTracksPlaying = 2;

    [SerializeField]
    private float m_trackSwapTime = 2;

    private AudioManager m_audioManager;

    private MusicManager m_musicManager;

    private SceneTransitionManager m_sceneManager;

    private RestrictionsManager m_restrictionManager;

    private List<MusicPlayer> m_musicPlayers = new List<MusicPlayer>();

    private bool m_isPaused;

    /// <summary>
    /// Bit set of active pause sources; music stays paused while any bit is set.
    /// </summary>
    private int m_isPauseState;

    /// <summary>
    /// Holds one deferred key; a newer deferred request replaces it.
    /// </summary>
    private MusicKey m_cachedMusicTrack = MusicKey.NotPlaying;

    public int MaxTracksPlaying { get { return m_maxTracksPlaying; } set { m_maxTracksPlaying = value; } }

    public float TrackSwapTime { get { return m_trackSwapTime; } }

    /// <summary>
    /// Reports NotPlaying both for an empty list and for a last player whose state is None.
    /// </summary>
    public MusicKey CurrentTrackType {
        get {
            if(m_musicPlayers.Count > 0) {
                var lastPlayer = m_musicPlayers.Last();
                if(lastPlayer.IsPlaying) {
                    return lastPlayer.Data.Key;
                }
            }
            return MusicKey.NotPlaying;
        }
    }

    public bool HasCachedMusic { get { return m_cachedMusicTrack != MusicKey.NotPlaying; } }

    /// <summary>
    /// Guards PlayMusic; while this is false, requests are only cached.
    /// </summary>
    public bool CanPlayMusic { get { return m_audioManager != null && m_audioManager.IsLoaded && !m_audioManager.MusicMuted; } }

    public void Initialise()
    {
        m_audioManager = ManagerCollection.Get<AudioManager>();
        m_musicManager = ManagerCollection.Get<MusicManager>();
        m_sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        m_restrictionManager = ManagerCollection.Get<RestrictionsManager>();
    }

    void OnApplicationFocus(bool focus)
    {
        if(focus) {
            UnPause(MusicManager.PauseType.ApplicationFocus);
        }
        else {
            Pause(MusicManager.PauseType.ApplicationFocus);
        }
    }

    public void PlayMusic(MusicKey key)
    {
        // Deferred keys are replayed by MusicMuteChanged or MusicFinishedPlaying.
        if(!CanPlayMusic) {
            m_cachedMusicTrack = key;

            return;
        }

        MusicPlayer lastPlayer = m_musicPlayers.Count > 0 ? m_musicPlayers.Last() : null;
        // The current track blocks keys in its Overrides list; the request waits in the cache
        // until that track finishes.
        if(lastPlayer != null && lastPlayer.IsPlaying && lastPlayer.Data.Overrides.Contains(key)) {
            m_cachedMusicTrack = key;

            return;
        }

        // IsInstantiated being true means the list is non-empty, so lastPlayer is not null on the
        // else branch.
        if(!IsInstantiated(key)) {
            StartSong(key);
        }
        else if(lastPlayer.Data.Key == key && lastPlayer.IsPlaying) {
            return;
        }

        // After StartSong the new player is already last; index is negative only when the database
        // has no entry for the key.
        int index = MusicPlayerIndex(key);
        if(index < 0) {
            return;
        }
        MusicPlayer player = m_musicPlayers[index];
        // Moving the player to the end makes it the current track, which RefreshMusicPlayerState
        // relies on.
        if(index != m_musicPlayers.Count - 1) {
            m_musicPlayers.RemoveAt(index);
            m_musicPlayers.Add(player);
        }

        RefreshMusicPlayerState();
    }

    public void MuteMusic()
    {
        for(int i = 0; i < m_musicPlayers.Count; i++) {
            m_musicPlayers[i].Mute();
        }
    }

    public void MusicMuteChanged(bool isMuted)
    {
        if(!isMuted && m_cachedMusicTrack != MusicKey.NotPlaying) {
            // Only an unmute triggers a replay; muting leaves the cache as it is.
            PlayCachedMusic();
        }
    }

    private void PlayCachedMusic()
    {
        PlayMusic(m_cachedMusicTrack);
        // The cache is cleared only after PlayMusic returns.
        m_cachedMusicTrack = MusicKey.NotPlaying;
    }

    private void MusicFinishedPlaying(MusicPlayer player)
    {
        if(HasCachedMusic) {
            PlayCachedMusic();
        }
        else if(m_musicPlayers.Count > 1) {
            // The finishing player is the last entry, so the one just below it becomes current
            // again.
            PlayMusic(m_musicPlayers[m_musicPlayers.Count - 2].Data.Key);
        }
        else {
            // No older track is left, so the MusicManager is told which popup is showing.
            m_musicManager.PopupOpened(m_sceneManager.CurrentPopupType);
        }
    }

    /// <summary>
    /// Requires a non-empty list; it is only called from PlayMusic after the key's player has been
    /// found.
    /// </summary>
    private void RefreshMusicPlayerState()
    {
        var lastPlayerIndex = m_musicPlayers.Count - 1;
        var lastPlayer = m_musicPlayers[lastPlayerIndex];
        // When false, the new track jumps to full volume and every older player is muted at once,
        // because the fade-out branch also needs shouldFadeIn.
        var shouldFadeIn = lastPlayer.Data.FadeInFirstSong || !lastPlayer.IsVolumeMuted;

        for(int i = 0; i < m_musicPlayers.Count; i++) {

            MusicPlayer player = m_musicPlayers[i];
            // Distance from the top, counting the current player as 1. With four players
            // (lastPlayerIndex 3), i = 2 gives 2 and i = 1 gives 3, so with MaxTracksPlaying 2
            // only i = 2 fades out.
            int position = lastPlayerIndex - i + 1;
            if(i == lastPlayerIndex) {

                if(!player.IsPlaying) {
                    player.PlayRandomSong();
                }

                if(shouldFadeIn) {
                    player.UnMute();
                }
                else {
                    player.UnMuteNow();
                }

                // The listener is removed before it is added, so a player that becomes current
                // again does not report its finish twice.
                player.OnMusicFinishedPlaying -= MusicFinishedPlaying;
                player.OnMusicFinishedPlaying += MusicFinishedPlaying;
            }
            else if(position <= MaxTracksPlaying && shouldFadeIn) {
                if(player.IsPlaying) {
                    player.OnMusicFinishedPlaying -= MusicFinishedPlaying;
                    player.Mute();
                }
            }
            else {
                player.OnMusicFinishedPlaying -= MusicFinishedPlaying;
                player.MuteNow();
            }
        }
    }

    private void StartSong(MusicKey key)
    {
        MusicDatabase.MusicTypeData data = m_database.Find(key);
        if(data == null) {
            Debug.LogWarning("Unknown Music key '"+ key +"'");
            return;
        }

        // The alternate dungeon template is used only for the Dungeon key, and only when the
        // restriction flag is on.
        var enableDungeonTheme = key == MusicKey.Dungeon && m_restrictionManager.Restrictions.EnablePSASystem;
        var playerTemplate = enableDungeonTheme ? m_dungeonMusicPlayerTemplate : m_musicPlayerTemplate;

        MusicPlayer player = Instantiate(playerTemplate, transform);
        player.name = string.Format("{0}({1})", m_musicPlayerTemplate.gameObject.name, key.ToString());

        player.SetVisible(true);

        // Initialize reads the clip list through GetMusicData, so it must run before the player
        // can play.
        player.Initialize(data, this);

        m_musicPlayers.Add(player);
    }

    public bool IsInstantiated(MusicKey key)
    {
        for(int i=0;i< m_musicPlayers.Count;i++) {
            if(m_musicPlayers[i].Data.Key == key) {
                return true;
            }
        }
        return false;
    }

    private int MusicPlayerIndex(MusicKey key)
    {
        for(int i = 0; i < m_musicPlayers.Count; i++) {
            if(m_musicPlayers[i].Data.Key == key) {
                return i;
            }
        }
        return -1;
    }

    public void Pause(MusicManager.PauseType pauseType)
    {
        int pauseType32 = (int)pauseType;
        // Example: focus loss sets its bit, and a second pause type sets another; unpausing one
        // leaves the other set, so music stays paused.
        m_isPauseState |= pauseType32;
        RefreshPauseState();
    }

    public void UnPause(MusicManager.PauseType pauseType)
    {
        int pauseType32 = (int)pauseType;
        m_isPauseState &= ~pauseType32;
        RefreshPauseState();
    }

    private void RefreshPauseState()
    {
        bool isPaused = (m_isPauseState > 0);
        // Players are only touched when the combined state flips, so repeated pauses from one
        // source do nothing.
        if(isPaused == m_isPaused) {
            return;
        }

        m_isPaused = isPaused;

        for(int i=0;i< m_musicPlayers.Count;i++) {
            if(m_isPaused) {
                m_musicPlayers[i].Pause();
            }
            else {
                m_musicPlayers[i].UnPause();
            }
        }

    }

    public void StopCurrentSong()
    {
        if(m_musicPlayers.Count > 0) {
            // Stop resets the player without raising its finish event, so no older track takes
            // over.
            m_musicPlayers.Last().Stop();
        }
    }

    public void ContinueLastSong()
    {
        if(m_musicPlayers.Count > 1) {
            // Starts a new clip on the second-to-last player without reordering the list or
            // changing its volume state.
            m_musicPlayers[m_musicPlayers.Count - 2].PlayRandomSong();
        }
    }

    public void Shutdown()
    {
    }

    public List<MusicDatabase.MusicClipData> GetMusicData(MusicDatabase.MusicTypeData data)
    {
        // Falls back to the instrumental list when there are no lyric clips or lyrics are disabled
        // by the restrictions.
        if(data.ClipList.Count == 0 || !m_restrictionManager.Restrictions.EnableMusicWithLyrics) {
            return data.InstrumentalClipList;
        }
        return data.ClipList;
    }
}

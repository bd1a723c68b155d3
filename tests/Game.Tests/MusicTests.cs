/*
 * Checks background music by finding each track's MusicPlayer object, named "MusicPlayer(key)",
 * and reading its AudioSource while typed "wait" commands advance game time. Player returns null
 * when no object for the key exists, so Source throws for a key whose player has not been created;
 * the tests only call it for tracks already started. Current reads the controller's current track
 * type, which the tests compare after screen changes, muting and focus changes.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The music, which MusicController plays for each screen.
    /// </summary>
    public class MusicTests
    {
        static MusicPlayer Player(MusicKey key)
        {
            var go = GameObject.Find("MusicPlayer(" + key + ")");
            // GetComponent is only called on an object that was found.
            return go == null ? null : go.GetComponent<MusicPlayer>();
        }

        static AudioSource Source(MusicKey key) { return Player(key).GetComponent<AudioSource>(); }

        static MusicKey Current { get { return App.Get<MusicController>().CurrentTrackType; } }

        [Fact]
        public void AScreensMusicPlaysItsIntroThenAWeightedClipAndTheNextScreensMusicFadesItOut()
        {
            using (var run = new GameRun())
            {
                var dungeon = Player(MusicKey.Dungeon);
                // Straight after start, the dungeon source holds the intro clip, not one of the
                // weighted clips.
                Assert.Same(dungeon.Data.IntroClip.Clip, Source(MusicKey.Dungeon).clip);
                run.Type("wait 3");
                // After 3 seconds the fade-in has finished and the player is Playing at full
                // volume.
                Assert.Equal(MusicPlayer.PlayerState.Playing, dungeon.CurrentState);
                Assert.Equal(1f, Source(MusicKey.Dungeon).volume);
                run.Type("wait 6");
                // After 9 seconds in all, the intro is over and the source holds one of the clips
                // listed in the track's music data.
                Assert.Contains(App.Get<MusicController>().GetMusicData(dungeon.Data), clip => clip.Clip == Source(MusicKey.Dungeon).clip);
                // The clip fades out at its end, and the next one fades in again.
                run.Type("wait " + ((int)Source(MusicKey.Dungeon).clip.length + 3));
                Assert.Equal(1f, Source(MusicKey.Dungeon).volume);

                // Opening the PvP hub makes PvP the current track and mutes the dungeon player
                // rather than removing it. Closing the section brings the dungeon track back at
                // full volume.
                run.Type("SceneTransitionManager ShowPopup PvPHub", "wait 3");
                Assert.Equal(MusicKey.PvP, Current);
                Assert.Equal(1f, Source(MusicKey.PvP).volume);
                Assert.True(dungeon.IsMuted);
                run.Type("SceneTransitionManager CloseSection", "wait 3");
                Assert.Equal(MusicKey.Dungeon, Current);
                Assert.Equal(1f, Source(MusicKey.Dungeon).volume);

                // NotPlaying is rejected as an unknown key, and the current track stays Dungeon.
                App.Get<MusicController>().PlayMusic(MusicKey.NotPlaying);
                Assert.Contains(run.Log, line => line.Contains("Unknown Music key 'NotPlaying'"));
                Assert.Equal(MusicKey.Dungeon, Current);
            }
        }

        [Fact]
        public void MutingTheMusicStopsItAndUnmutingPlaysTheScreensMusicAgain()
        {
            using (var run = new GameRun())
            {
                var music = App.Get<AudioManager>().GetVolumeControl(VolumeControl.Channel.Music);
                // Muting the music channel sets the current track to NotPlaying. Unmuting plays
                // the current screen's track again, here Dungeon.
                music.Mute(true);
                Assert.Equal(MusicKey.NotPlaying, Current);
                run.Type("wait 1");
                music.Mute(false);
                run.Type("wait 3");
                Assert.Equal(MusicKey.Dungeon, Current);
                Assert.Equal(1f, Source(MusicKey.Dungeon).volume);
            }
        }

        [Fact]
        public void LosingFocusPausesTheMusicAndRegainingItResumes()
        {
            using (var run = new GameRun())
            {
                run.Type("wait 2");
                var source = Source(MusicKey.Dungeon);
                // The broadcast mimics the application losing focus, and the playback time is
                // captured right after it.
                PlayerLoop.Broadcast("OnApplicationFocus", false);
                float pausedAt = source.time;
                run.Type("wait 2");
                Assert.False(source.isPlaying);
                // The time does not move during 2 seconds, so the source is paused, not stopped,
                // and playback resumes from that point once focus returns.
                Assert.Equal(pausedAt, source.time);
                PlayerLoop.Broadcast("OnApplicationFocus", true);
                run.Type("wait 1");
                Assert.True(source.time > pausedAt);
            }
        }
    }
}

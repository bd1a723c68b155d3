/*
 * Plays sound keys through the running game's SoundManager and checks the clip, mixer group and
 * pooled source it returns, that a key with no group and a muted SFX channel both give null, and
 * that alwaysPlay gets past the mute.
 */
using Xunit;

namespace Game.Tests
{
    public class AudioTests
    {
        [Fact]
        public void AnSfxKeyPlaysAClipOfItsGroupOnAPooledSourceAndAKeyWithoutAGroupPlaysNothing()
        {
            using (var run = new GameRun())
            {
                var source = App.SoundManager.PlaySoundType(SFXAudioKey.UI_Button_Generic);
                // Either clip of the group may be picked, so both names are accepted.
                Assert.Contains(source.clip.name, new[] { "ui_button_1", "ui_button_2" });
                Assert.Equal("UI", source.outputAudioMixerGroup.name);
                // The same AudioSource object comes back for a different key.
                Assert.Same(source, App.SoundManager.PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen));
                Assert.Null(App.SoundManager.PlaySoundType(SFXAudioKey.MGRoom1));
            }
        }

        [Fact]
        public void MutedSoundsPlayNothingUnlessAskedToAlwaysPlay()
        {
            using (var run = new GameRun())
            {
                App.Get<AudioManager>().GetVolumeControl(VolumeControl.Channel.SFX).Mute(true);
                Assert.Null(App.SoundManager.PlaySoundType(SFXAudioKey.AttackHit_Tap));
                Assert.NotNull(App.SoundManager.PlaySoundType(SFXAudioKey.AttackHit_Tap, alwaysPlay: true));
            }
        }
    }
}

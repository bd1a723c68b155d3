/*
 * Checks the full-screen darkenator's per-flag show and hide bookkeeping, and that audio choices
 * made in the settings section survive a restart. Both tests drive the game through GameRun and
 * its typed commands.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void DarkenatorShowsUntilAFlagHidesItAndReturnsWhenEveryHidingFlagShowsIt()
        {
            using (new GameRun())
            {
                var darkenator = App.Get<FullScreenDarkenator>();
                Assert.False(darkenator.gameObject.activeSelf);

                // One flag showing is enough to activate the object and create its Darkenator
                // child.
                darkenator.ShowDarkenator(DarkenatorFlag.PurchaseManager);
                Assert.True(darkenator.gameObject.activeSelf);
                Assert.NotNull(GameObject.Find("Darkenator"));

                darkenator.HideDarkenator(DarkenatorFlag.PurchaseManager);
                darkenator.HideDarkenator(DarkenatorFlag.AdvertisingManager);
                // PurchaseManager shows again, but AdvertisingManager still holds its hide, so the
                // object stays inactive; every flag that hid it must show before it returns.
                darkenator.ShowDarkenator(DarkenatorFlag.PurchaseManager);
                Assert.False(darkenator.gameObject.activeSelf);

                darkenator.ShowDarkenator(DarkenatorFlag.AdvertisingManager);
                darkenator.ShowSpinner(DarkenatorFlag.AdvertisingManager);
                Assert.NotNull(GameObject.Find("Spinner"));
                // The layer stays while the spinner still shows.
                darkenator.HideDarkenator(DarkenatorFlag.AdvertisingManager);
                // The Darkenator child goes away on its own; the object itself stays active until
                // HideSpinner clears the spinner for the same flag.
                Assert.Null(GameObject.Find("Darkenator"));
                Assert.True(darkenator.gameObject.activeSelf);
                darkenator.HideSpinner(DarkenatorFlag.AdvertisingManager);
                Assert.False(darkenator.gameObject.activeSelf);
            }
        }

        [Fact]
        public void TheSettingsSectionMutesTheMusicAndSetsTheSoundsVolumeAndTheNextStartKeepsThem()
        {
            var run = new GameRun();
            // Muting music shows the MusicMuted marker, while a 0.5 sound volume leaves
            // SoundsMuted hidden.
            run.Type("wait 1", "TutorialManager Skip", "TopBarInEnvironmentLayer OnSettingsClicked", "wait 0.5", "SettingsSection MuteMusic true", "SettingsSection SetSoundsVolume 0.5");
            Assert.NotNull(GameObject.Find("MusicMuted"));
            Assert.Null(GameObject.Find("SoundsMuted"));
            // Restart begins a new game on the same saves; both settings must come back, with 0.5
            // displayed as 50%.
            using (run = run.Restart())
            {
                run.Type("wait 1", "TopBarInEnvironmentLayer OnSettingsClicked", "wait 0.5");
                Assert.NotNull(GameObject.Find("MusicMuted"));
                Assert.Null(GameObject.Find("SoundsMuted"));
                Assert.Equal("50%", GameObject.Find("SoundsVolume").GetComponent<UnityEngine.UI.Text>().text);
            }
        }
    }
}

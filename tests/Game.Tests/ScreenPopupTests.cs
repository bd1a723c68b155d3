/*
 * Exercises the scene manager's popup and section handling in a fresh GameRun: each popup loads
 * its own scene and is pushed on a stack, closing pops it and unloads that scene, a section clears
 * all popups and may hide the environment camera, and back closes the top item. Input stays
 * blocked while a popup scene loads, and other systems can hold their own block through flags. A
 * last test spins the super charger wheel and checks where it lands.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The jobs of SceneTransitionManager.
    /// </summary>
    public class ScreenPopupTests
    {
        [Fact]
        public void TheSuperChargerPopupsWheelSpinsOntoASlotOfTheMultiplierWon()
        {
            using (var run = new GameRun())
            {
                // The spin is given ten seconds to finish before the wheel is read.
                run.Type("SceneTransitionManager ShowPopup SuperCharger", "wait 0.1", "IVIWheel SpinWheelSequence 3", "wait 10");
                var wheel = GameObject.Find("IVIWheel");
                // The Glow3x animator flag marks the 3x multiplier as won.
                Assert.True(wheel.GetComponent<Animator>().GetBool("Glow3x"));
                // The 3x slots are the odd ones, 45 degrees apart.
                Assert.Equal(45, wheel.transform.Find("Wheel").localRotation.eulerAngles.z % 90, 1);
            }
        }

        [Fact]
        public void ShowingAPopupLoadsAndPushesItsSceneAndClosingPopsIt()
        {
            using (var run = new GameRun())
            {
                var scenes = App.SceneManager;
                var shown = new List<PopupType>();
                var closed = new List<PopupType>();
                // Event handlers record each popup type as it is shown or closed, in order.
                scenes.OnPopupShown += shown.Add;
                scenes.OnPopupClosed += closed.Add;

                run.Type("SceneTransitionManager ShowPopup PlayerLevel", "SceneTransitionManager ShowPopup DefenderSelect");
                Assert.Equal(new[] { PopupType.PlayerLevel, PopupType.DefenderSelect }, shown);
                Assert.Equal(PopupType.DefenderSelect, scenes.CurrentPopupType);
                // The top popup's scene stays loaded while it is shown.
                Assert.True(SceneManager.GetSceneByName("DefenderSelectPopup").isLoaded);
                // One offset above the popup under it, and the bars hidden as its row says.
                Assert.Equal(200, scenes.CurrentPopup.PopupCanvas.sortingOrder);
                // Its canvas draws with the UI camera (CanvasSetup).
                Assert.Same(App.Get<Cameras>().UICamera, scenes.CurrentPopup.PopupCanvas.worldCamera);
                // The bottom bar is hidden while this popup is on top and comes back once it
                // closes.
                Assert.Null(GameObject.Find("BottomBar"));

                run.Type("DefenderSelectPopup Close");
                Assert.Equal(new[] { PopupType.DefenderSelect }, closed);
                Assert.Equal(PopupType.PlayerLevel, scenes.CurrentPopupType);
                Assert.False(SceneManager.GetSceneByName("DefenderSelectPopup").isLoaded);
                Assert.NotNull(GameObject.Find("BottomBar"));

                // A popup shown again from lower in the stack is brought back, and closing the top one keeps those under it.
                run.Type("SceneTransitionManager ShowPopup DefenderSelect", "SceneTransitionManager ShowPopup PlayerLevel");
                // Showing PlayerLevel again brings it back to the top and unloads DefenderSelect's
                // scene.
                Assert.Equal(PopupType.PlayerLevel, scenes.CurrentPopupType);
                Assert.False(SceneManager.GetSceneByName("DefenderSelectPopup").isLoaded);
                // Closing DefenderSelect by type leaves PlayerLevel on top.
                run.Type("SceneTransitionManager ShowPopup DefenderSelect", "SceneTransitionManager ClosePopupOrSection DefenderSelect");
                Assert.Equal(PopupType.PlayerLevel, scenes.CurrentPopupType);

                // PopupType.None has no popup, so showing it fails and logs why.
                Assert.Equal(SceneTransitionManager.ShowPopupResult.FailedToShow, scenes.ShowPopup(PopupType.None));
                Assert.Contains(run.Log, line => line.Contains("Tried to open Popup None but it doesn't exist."));
                // Popping the last popup leaves nothing visible and the current type None.
                run.Type("SceneTransitionManager PopPopup");
                Assert.False(scenes.IsPopupVisible);
                Assert.Equal(PopupType.None, scenes.CurrentPopupType);
            }
        }

        [Fact]
        public void BackClosesThePopupBeforeTheSectionAndAnOpaqueSectionHidesTheEnvironment()
        {
            using (var run = new GameRun())
            {
                var scenes = App.SceneManager;
                run.Type("SceneTransitionManager ShowPopup PlayerLevel", "SceneTransitionManager ShowPopup Store");
                // A section clears the popups before it loads.
                Assert.False(scenes.IsPopupVisible);
                // The Store section hides the environment camera while it is open.
                Assert.False(Cameras.Instance.EnvironmentCamera.enabled);

                run.Type("SceneTransitionManager ShowPopup Mission");
                Assert.Equal(PopupType.Mission, scenes.CurrentPopupOrSectionType);
                // Back pops the Mission popup first, leaving the Store section current.
                Assert.Equal(BackPressedResult.PopupPopped, scenes.BackPressed());
                Assert.Equal(PopupType.Store, scenes.CurrentPopupOrSectionType);
                // Showing or hiding a section that is already shown hides it, which turns the
                // environment camera back on.
                Assert.Equal(SceneTransitionManager.ShowOrHidePopupResult.Hidden, scenes.ShowOrHidePopup(PopupType.Store));
                Assert.True(Cameras.Instance.EnvironmentCamera.enabled);
                // With no popup or section left, back is not handled.
                Assert.Equal(BackPressedResult.NotHandled, scenes.BackPressed());
            }
        }

        [Fact]
        public void InputIsBlockedFromTheStartOfAPopupLoadUntilItFinishes()
        {
            using (var run = new GameRun())
            {
                var scenes = App.SceneManager;
                var input = App.Get<InputManager>();
                // ShowPopup returns Shown at once, while the scene is still loading and input is
                // blocked.
                Assert.Equal(SceneTransitionManager.ShowPopupResult.Shown, scenes.ShowPopup(PopupType.PlayerLevel));
                Assert.False(input.IsEnabled);
                // One load at a time, and back is ignored while it runs.
                Assert.Equal(SceneTransitionManager.ShowPopupResult.FailedToShow, scenes.ShowPopup(PopupType.Mission));
                Assert.Equal(BackPressedResult.NotHandled, scenes.BackPressed());

                run.Type("wait 0.1");
                // After the load finishes, input is enabled and PlayerLevel is current.
                Assert.True(input.IsEnabled);
                Assert.Equal(PopupType.PlayerLevel, scenes.CurrentPopupType);

                // Another system's block outlasts the popup load.
                input.DisableSystem(InputBlockFlags.RaidResults);
                run.Type("SceneTransitionManager ShowPopup Mission");
                Assert.Equal(PopupType.Mission, scenes.CurrentPopupType);
                // The RaidResults flag keeps input blocked after the Mission load ends, until that
                // flag is enabled again.
                Assert.False(input.IsEnabled);
                input.EnableSystem(InputBlockFlags.RaidResults);
                Assert.True(input.IsEnabled);
            }
        }
    }
}

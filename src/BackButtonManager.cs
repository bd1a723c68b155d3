/*
 * Handles the Escape key, which Unity reports for the Android back button, by walking a fixed
 * priority chain each frame. The chain runs from an open web view, an uninitialized app, the exit
 * confirmation, disabled input, tutorial overrides, popups and an active raid, down to PvP defense
 * setup, with the exit flow as the fallback. Each step that acts returns, so one press triggers
 * one action. Managers are looked up on every press through GetManager, which reports a missing
 * one to Crashlytics.
 */
using UnityEngine;
using System.Diagnostics;
using Fabric.Crashlytics;

public class BackButtonManager : MonoBehaviour {
  private MelriLor.Core.WebView m_currentWebView;

  public MelriLor.Core.WebView CurrentWebView {
    get { return m_currentWebView; }
    set { m_currentWebView = value; }
  }

  private void Update() {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      // An open web view sits above everything else, so it takes the press.
      if (m_currentWebView != null && !m_currentWebView.Closed) {
        m_currentWebView.Hide();
        return;
      }

      // Before App reports initialization, the press quits directly without consulting any
      // manager.
      if (!App.HasInitialized) {
        UnityEngine.Application.Quit();
        return;
      }

      var sceneTransitionManager = GetManager<SceneTransitionManager>();

      // Back on the exit confirmation goes to that popup's own handler rather than starting
      // another exit flow.
      if (sceneTransitionManager.CurrentPopupType == PopupType.ExitConfirmation) {
        sceneTransitionManager.BackPressed();
        return;
      }

      var inputManager = GetManager<InputManager>();
      // With input disabled, popups and tutorials are skipped and the press goes straight to the
      // exit flow.
      if (!inputManager.IsEnabled) {
        sceneTransitionManager.StartExitAppFlow();
        return;
      }

      //a tutorial may override what the back button does
      TutorialManager tutorialManager = GetManager<TutorialManager>();
      if (tutorialManager.ViewController != null && tutorialManager.ViewController.BackPressed()) {
        return;
      }

      //the order here is important
      if (tutorialManager.IsTutorialActive()) {
        // During a tutorial, only these secondary popups or a view controller that allows back let
        // the press reach popup handling; otherwise the exit flow starts.
        bool isShowingNonPrimaryPopup = sceneTransitionManager.CurrentPopupType == PopupType.ChestSummary
            || sceneTransitionManager.CurrentPopupType == PopupType.RaidSummary
            || sceneTransitionManager.CurrentPopupType == PopupType.PvPAttackResults
            || sceneTransitionManager.CurrentPopupType == PopupType.RateGame
            || sceneTransitionManager.CurrentPopupType == PopupType.EnableNotifications
            || sceneTransitionManager.CurrentPopupType == PopupType.PvPDefenseResults
            || sceneTransitionManager.CurrentPopupType == PopupType.ExitConfirmation;
        bool shouldHandlePopup = isShowingNonPrimaryPopup || tutorialManager.ViewController != null && tutorialManager.ViewController.IsBackButtonAllowed;
        if (!shouldHandlePopup) {
          sceneTransitionManager.StartExitAppFlow();
          return;
        }
      }

      //check for a system Popup visibility first.
      if (sceneTransitionManager.BackPressed() != BackPressedResult.NotHandled) return;

      // An active raid that is not already set to pause gets the battle pause popup instead of the
      // exit flow.
      if (ShouldPauseRaids()) {
        sceneTransitionManager.ShowPopup(PopupType.PvPBattlePause);
        return;
      }

      var defenseSetupUI = GetDefenseSetupUI();
      var isInDefense = GetManager<CharacterManager>().InPvPDefenseSetup;

      if (defenseSetupUI != null) {
        if (isInDefense)
          defenseSetupUI.DoneClicked();
      }

      // The flag is read again after DoneClicked, so if that call ended setup the press falls
      // through to the exit flow.
      if (GetManager<CharacterManager>().InPvPDefenseSetup)
        return;

      sceneTransitionManager.StartExitAppFlow();
    }
  }

  /// <summary>
  /// Returns null when the manager is missing, after logging a custom exception whose stack trace
  /// includes source file information.
  /// </summary>
  private T GetManager<T>() where T : MonoBehaviour {
    var manager = ManagerCollection.Get<T>();
    if (manager == null) {
      Crashlytics.RecordCustomException("MissingManagerException", string.Concat("Couldn't find ", typeof(T)), new StackTrace(true));
      return null;
    }
    return manager;
  }

  private bool ShouldPauseRaids() {
    var raidManager = GetManager<RaidManager>();
    // The raid counts only if the user is in one and the current PvP raid is active.
    var isRaidAndActive = raidManager.IsInRaid() && RaidManager.IsActive(raidManager.GetCurrentPvPRaid());
    return isRaidAndActive && !raidManager.RaidShouldPause();
  }

  private PVPDefenseSetupUI GetDefenseSetupUI() {
    return SingletonInstance<UserInterfaceManager>.Instance.PVPDefenseSetupUI;
  }
}

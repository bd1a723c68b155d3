/*
 * Loads and unloads Unity scenes additively for three kinds of content: whole screens, one section
 * at a time, and popups stacked in m_popUpStack. Initialise turns the inspector lists into
 * lookups. ShowPopup then picks a section or popup definition, and ShowScene runs a pre-load
 * callback before the ChangeScene coroutine loads the scene, makes it active and runs a post-load
 * callback. The post-load callbacks record the current objects, set the UI bars, cameras, sorting
 * and focus, and re-enable input. Closing goes back down the stack: CloseTopPopup unloads the top
 * scene, pops it and lets PopupClosed restore the UI from whatever lies below. While
 * m_isLoadInProgress is set, most entry points return early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Input = UnityEngine.Input;

/// <summary>
/// A single instance, reached through SingletonInstance, that holds all popup, section and screen
/// bookkeeping for the shared state below.
/// </summary>
public sealed class SceneTransitionManager : SingletonInstance<SceneTransitionManager>, IInitialised
{
    /// <summary>
    /// Added to the previous popup canvas's sortingOrder in PostLoadPopup. For example, a previous
    /// canvas at 150 puts the new popup at 250 or more. CloudConflict uses 100 times this value,
    /// 10000.
    /// </summary>
    public static int POPUP_SORTING_OFFSET = 100;

    /// <summary>
    /// Each event starts with an empty delegate, so the methods below invoke it with no null check
    /// even when nothing is subscribed.
    /// </summary>
    public event Action<PopupType> OnPopupClosed = delegate { };
    public event Action<PopupType> OnPopupShown = delegate { };
    public event Action<PopupType> OnSectionEntered = delegate { };
    public event Action<PopupType> OnSectionExited = delegate { };
    public event Action OnPreLoadSection = delegate { };
    public event Action OnPostLoadSection = delegate { };

    public enum ScreenType
    {
        None = 0,
        Loading,
        Game,
    }

    /// <summary>
    /// Cast straight to an int canvas sortingOrder and used as a floor in PostLoadPopup and
    /// PostOpenDebugMenu.
    /// </summary>
    public enum PopupSort
    {
        BehindUiFrame   = 0,
        InfrontUiFrame  = 50,
    }

    /// <summary>
    /// The numeric values are not in declaration order; ToFlags matches on the names. DontChange
    /// makes ToggleUI leave the bars as they are.
    /// </summary>
    public enum UIState
    {
        DontChange = 0,
        ShowOnlyTopBar = 1,
        ShowOnlyTopBarWallet = 5,
        ShowOnlyTopBarCurrency = 8,
        ShowOnlyTopBarCurrencyNoInteract = 9,
        ShowOnlyBottomBar = 2,
        ShowBothBars = 3,
        ShowNoBars = 4,
        ShowTopWalletAndBottomBar = 6,
        ShowTopCurrencyAndBottomBar = 7,
        ShowTopCurrencyAndBottomBarNoInteract = 10,
        ShowTopCurrencyNoWheel = 11,
        ShowTopCurrencyAndBottomBarNoPoison = 12
    }

    public enum ShowPopupResult
    {
        Shown,
        FailedToShow,
    }

    public enum ShowOrHidePopupResult
    {
        Shown,
        Hidden,
        FailedToShow,
        FailedToHide,
    }

    [Serializable]
    public class ScreenName
    {
        public string Name;
        public ScreenType Type;
    }

    [Serializable]
    public class PopupName
    {
        public string Name;
        public PopupType Type;
        public UIState UIState;
        public PopupSort Sorting;
        /// <summary>
        /// When true, showing the scene disables the environment camera and sets the UI camera to
        /// clear depth only; PopupClosed and SectionExited undo both.
        /// </summary>
        public bool IsOpaque;
    }

    public bool IsLoadInProgress { get { return m_isLoadInProgress; } }

    public string CurrentScreenName
    {
        get { return m_currentScreenName; }
    }

    public string PreviousScreen
    {
        get { return m_previousScreenName; }
    }

    public Popup CurrentPopup
    {
        get { return m_currentPopup; }
    }

    public Popup PreviousPopup
    {
        get { return m_previousPopup; }
    }

    public Popup CurrentSection
    {
        get { return m_currentSectionObject; }
    }

    public bool IsSwitchingSection { get { return m_switchingSection; } }

    /// <summary>
    /// Counts only stacked popup scenes; the section and the debug menu are never pushed onto
    /// m_popUpStack.
    /// </summary>
    public bool IsPopupVisible
    {
        get { return m_popUpStack.Count > 0; }
    }

    public float SceneLoadProgress
    {
        // Gives the progress of the most recent load, because the operation field is replaced on
        // each load and is not reset once it finishes.
        get { return m_sceneLoadOperation != null ? m_sceneLoadOperation.progress : 0f; }
    }

    /// <summary>
    /// GetScreenTypeByName scans m_screens and logs a warning, returning None, when the name isn't
    /// listed.
    /// </summary>
    public ScreenType CurrentScreenType { get { return GetScreenTypeByName(m_currentScreenName); } }
    public ScreenType PreviousScreenType { get { return GetScreenTypeByName(m_previousScreenName); } }
    public string CurrentPopUpName { get { return m_currentPopUpName; } }
    public PopupType CurrentPopupType { get { return m_currentPopupType; } }
    public PopupType CurrentSectionType { get { return m_currentSectionType; } }
    /// <summary>
    /// An open popup takes priority over the section beneath it.
    /// </summary>
    public PopupType CurrentPopupOrSectionType { get { return m_currentPopupType == PopupType.None ? m_currentSectionType : m_currentPopupType; } }

    PopupType m_currentPopupType;
    PopupType m_currentSectionType;

	[SerializeField] List<ScreenName> m_screens = new List<ScreenName>();
    [SerializeField] List<PopupName> m_popups = new List<PopupName>();
    [SerializeField] List<PopupName> m_sections = new List<PopupName>();

    /// <summary>
    /// Built by Initialise. For each type, the first list entry wins.
    /// </summary>
    Dictionary<ScreenType, string> m_sceneLookup = new Dictionary<ScreenType, string>();
    Dictionary<PopupType, PopupName> m_popupLookup = new Dictionary<PopupType, PopupName>();
    Dictionary<PopupType, PopupName> m_sectionLookup = new Dictionary<PopupType, PopupName>();

    string m_currentScreenName;
    string m_previousScreenName;

    string m_currentSectionName;
    string m_currentPopUpName;

    bool m_isLoadInProgress;
    /// <summary>
    /// Scenes of open popups, with the bottom at index 0 and the top at the last index. Sections
    /// are tracked apart from it.
    /// </summary>
    List<Scene> m_popUpStack = new List<Scene>();

    /// <summary>
    /// Set only by PostOpenDebugMenu. Until then it is a default Scene whose isLoaded is false.
    /// </summary>
    Scene m_debugMenu;

    Popup m_currentPopup;
    Popup m_previousPopup;
    Popup m_currentSectionObject;
    /// <summary>
    /// Reset to a default Scene when the section closes, so isLoaded is false whenever no section
    /// is open.
    /// </summary>
    Scene m_currentSectionScene;

    /// <summary>
    /// True from PreLoadSection until PostLoadSection, so handlers of OnPreLoadSection,
    /// OnSectionEntered and OnPostLoadSection all see it as true.
    /// </summary>
    private bool m_switchingSection;

    private AsyncOperation m_sceneLoadOperation;

    /// <summary>
    /// Must run before ShowPopup or ChangeToScreen(ScreenType), since those read only the
    /// dictionaries and find nothing while they are empty. A duplicate type logs a warning and
    /// keeps the earlier entry.
    /// </summary>
    public void Initialise()
    {
        for (int i = 0; i < m_screens.Count; ++i)
        {
            if (!m_sceneLookup.ContainsKey(m_screens[i].Type))
            {
                m_sceneLookup.Add(m_screens[i].Type, m_screens[i].Name);
            }
            else
            {
                DKCLog.Warning("Tried to add scene {0} to {1}.", m_screens[i].Name, m_screens[i].Type);
            }
        }

        for (int i = 0; i < m_popups.Count; ++i)
        {
            if (!m_popupLookup.ContainsKey(m_popups[i].Type))
            {
                m_popupLookup.Add(m_popups[i].Type, m_popups[i]);
            }
            else
            {
                DKCLog.Warning("Tried to add popup {0} to {1}.", m_popups[i].Name, m_popups[i].Type);
            }
        }

        for (int i = 0; i < m_sections.Count; ++i)
        {
            if (!m_sectionLookup.ContainsKey(m_sections[i].Type))
            {
                m_sectionLookup.Add(m_sections[i].Type, m_sections[i]);
            }
            else
            {
                DKCLog.Warning("Tried to add section {0} to {1}.", m_sections[i].Name, m_sections[i].Type);
            }
        }

        SetFirstScene();
    }

    public void Shutdown()
    {

    }

    public void StartExitAppFlow()
    {
        StartCoroutine(ExitApp());
    }

    /// <summary>
    /// Only the current name is set; m_previousScreenName stays unset until the first ChangeScene.
    /// </summary>
    public void SetFirstScene()
    {
        m_currentScreenName = SceneManager.GetActiveScene().name;
    }

    /// <summary>
    /// Works through the layers from the top down: the popup's own handler, then popping the stack,
    /// then the section's handler, then closing the section. Each layer is reached only when the
    /// layer above didn't handle the press.
    /// </summary>
    public BackPressedResult BackPressed()
    {
        if (m_isLoadInProgress)
        {
            return BackPressedResult.NotHandled;
        }

        // A popup whose BackPressed returns false falls through to PopPopup, so the default is to
        // close it.
        if (m_currentPopup != null)
        {
            if (m_currentPopup.BackPressed())
            {
                return BackPressedResult.ConsumedByCustomHandler;
            }
        }

        if (PopPopup())
        {
            return BackPressedResult.PopupPopped;
        }

        // Reached only with an empty popup stack, since PopPopup returned true otherwise.
        if (m_currentSectionObject != null)
        {
            if (m_currentSectionObject.BackPressed())
            {
                return BackPressedResult.ConsumedByCustomHandler;
            }

            CloseCurrentSection();
            return BackPressedResult.SectionExited;
        }

        return BackPressedResult.NotHandled;
    }

    public bool PopPopup()
    {
        if(m_isLoadInProgress)
        {
            return false;
        }

        // Closing goes through CloseTopPopupAndLoadNextSceneDown, so the scene below becomes
        // active and gets its focus calls.
        if (m_popUpStack.Count > 0)
        {
            CloseTopPopupAndLoadNextSceneDown();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finishes as soon as no load is running. If ShowPopup started no load, because it failed or
    /// the popup was already current, the wait ends at once.
    /// </summary>
    public IEnumerator LoadPopupAysnc(PopupType type)
    {
        ShowPopup(type);

        yield return new WaitUntil(() => { return m_isLoadInProgress == false; });
    }

    public ShowPopupResult ShowPopup(PopupType type)
    {
        ShowPopupResult result = ShowPopupResult.FailedToShow;

        PopupName definition;

        bool found = false;
        bool isPopUp = false;

        // Sections are checked first, so a type listed in both lists opens as a section.
        if (m_sectionLookup.TryGetValue(type, out definition))
        {
            found = true;
        }
        else if (m_popupLookup.TryGetValue(type, out definition))
        {
            found = true;
            isPopUp = true;
        }
        else
        {
            DKCLog.Warning("Tried to open Popup {0} but it doesn't exist.", type);
        }

        if (found)
        {
            // A Debug definition is found but not shown here, and the result stays FailedToShow.
            if (type != PopupType.Debug)
            {
                if (isPopUp)
                {
                    result = ShowScene(definition, PreLoadPopup, PostLoadPopup);
                }
                else
                {
                    result = ShowScene(definition, PreLoadSection, PostLoadSection);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Reports Shown as soon as a load is started, not when it has finished.
    /// </summary>
    ShowPopupResult ShowScene(PopupName definition, Action preLoadCallback, Action<PopupName, Scene> postLoadCallback)
    {
        ShowPopupResult result;

        if (m_isLoadInProgress)
        {
            return ShowPopupResult.FailedToShow;
        }

        // Showing the current screen or the topmost popup again counts as Shown and loads nothing.
        if (m_currentScreenName == definition.Name || m_currentPopUpName == definition.Name)
        {
            return ShowPopupResult.Shown;
        }

        // For a popup lower in the stack, the popups above it are closed instead of loading it
        // again. For example, with [A,B,C] and A requested, C is closed in the loop, B by the
        // final close, and A is then re-registered on top.
        if (IsPopupAlreadyInStack(definition.Name) && ClosePopupsUntilSpecificPopupIsFound(definition.Name))
        {
            // The popup is on top again; the post-load callback pushes it back once.
            m_popUpStack.RemoveAt(m_popUpStack.Count - 1);
            if (preLoadCallback != null)
            {
                preLoadCallback();
            }
            if (postLoadCallback != null)
            {
                postLoadCallback(definition, SceneManager.GetActiveScene());
            }
            return ShowPopupResult.Shown;
        }

        // The pre-load step runs synchronously before the coroutine starts. PreLoadSection, for
        // instance, tears down popups and the old section before the new scene begins loading.
        if (preLoadCallback != null)
        {
            preLoadCallback();
        }
        StartCoroutine(ChangeScene(definition.Name, definition, postLoadCallback));
        result = ShowPopupResult.Shown;

        return result;
    }

    /// <summary>
    /// Paired with the EnableSystem call at the end of PostLoadPopup or PostLoadSection, so input
    /// stays blocked under PopupLoading during the load.
    /// </summary>
    private void PreLoadPopup()
    {
        InputManager inputManager = ManagerCollection.Get<InputManager>();
        inputManager.DisableSystem(InputBlockFlags.PopupLoading);
    }

    void PostLoadPopup(PopupName popupDefinition, Scene activeScene)
    {
        // m_previousPopup is captured before the new popup is stored, and the sorting and unfocus
        // steps below rely on it.
        m_previousPopup = m_currentPopup;
        m_currentPopup = GetPopupFromScene(activeScene);

        m_currentPopUpName = activeScene.name;
        m_currentPopupType = popupDefinition.Type;

        // The popup is pushed before ToggleUI and before the events fire, so handlers see it on
        // the stack.
        m_popUpStack.Add(activeScene);

        ToggleUI(popupDefinition.UIState);

        // Skipped when the popup object is already current, as when a stacked popup is brought
        // back to the top through ShowScene.
        if (m_currentPopup != null && m_currentPopup != m_previousPopup)
        {
            m_currentPopup.OnPopupFocused();
        }

        OnPopupShown(popupDefinition.Type);

        if (popupDefinition.IsOpaque)
        {
            SingletonInstance<Cameras>.Instance.EnvironmentCamera.enabled = false;
            SingletonInstance<Cameras>.Instance.UICamera.clearFlags = CameraClearFlags.Depth;
        }

        // Sorting is skipped for ChestSummary and when the scene has no root Popup.
        if (popupDefinition.Type != PopupType.ChestSummary &&
            CurrentPopup != null)
        {
            int offset = POPUP_SORTING_OFFSET;

            if( popupDefinition.Type == PopupType.CloudConflict )
            {
                offset = POPUP_SORTING_OFFSET * 100;
            }

            int PopupCanvasSortingOrder = (int)popupDefinition.Sorting;
            int PreviousPopupCanvasSortingOrder = (PreviousPopup != null ? PreviousPopup.PopupCanvas.sortingOrder : 0);

            // Worked case: Sorting InfrontUiFrame (50) with no previous popup gives Max(50, 0 +
            // 100) = 100, and a further popup over it gives Max(50, 200) = 200.
            CurrentPopup.PopupCanvas.sortingOrder = Mathf.Max(PopupCanvasSortingOrder, PreviousPopupCanvasSortingOrder + offset);
        }
        
        if (m_currentPopup != null && m_currentPopup != m_previousPopup)
        {
            m_currentPopup.OnPopupLoaded();
        }

        if (m_previousPopup != null)
        {
            m_previousPopup.OnPopupUnfocused();
        }

        InputManager inputManager = ManagerCollection.Get<InputManager>();
        inputManager.EnableSystem(InputBlockFlags.PopupLoading);
    }

    /// <summary>
    /// Tears down all popups and the current section first. The section close passes false, so the
    /// UI isn't restored; the incoming section applies its own UIState on load.
    /// </summary>
    private void PreLoadSection()
    {
        m_switchingSection = true;
        OnPreLoadSection();
        InputManager inputManager = ManagerCollection.Get<InputManager>();
        inputManager.DisableSystem(InputBlockFlags.PopupLoading);
        PopAllPopups();
        CloseCurrentSection(false);
    }

    /// <summary>
    /// The section scene is kept in its own fields and never added to m_popUpStack.
    /// </summary>
    private void PostLoadSection(PopupName popupDefinition, Scene activeScene)
    {
        m_currentSectionScene = activeScene;
        m_currentSectionObject = GetPopupFromScene(activeScene);

        m_currentSectionType = popupDefinition.Type;
        m_currentSectionName = activeScene.name;

        ToggleUI(popupDefinition.UIState);

        if (m_currentSectionObject != null)
        {
            m_currentSectionObject.OnPopupFocused();
        }

        OnSectionEntered(popupDefinition.Type);
        OnPostLoadSection();

        // Cleared only after OnSectionEntered and OnPostLoadSection have run.
        m_switchingSection = false;

        if (popupDefinition.IsOpaque)
        {
            SingletonInstance<Cameras>.Instance.EnvironmentCamera.enabled = false;
            SingletonInstance<Cameras>.Instance.UICamera.clearFlags = CameraClearFlags.Depth;
        }

        InputManager inputManager = ManagerCollection.Get<InputManager>();
        inputManager.EnableSystem(InputBlockFlags.PopupLoading);
    }

    /// <summary>
    /// Has the Action&lt;int, Scene&gt; shape that ChangeScene expects for screen changes. It
    /// resets the popup bookkeeping, clearing the stack list, and adopts the loaded scene's name as
    /// the current screen.
    /// </summary>
    private void PostLoadScene(int data, Scene activeScene)
    {
        m_currentScreenName = activeScene.name;

        m_currentPopUpName = string.Empty;
        m_currentPopupType = PopupType.None;
        m_popUpStack.Clear();
    }

    /// <summary>
    /// The debug menu is kept in m_debugMenu and not pushed onto the stack. Its canvas sorts one
    /// above the previous popup or at its PopupSort floor, whichever is higher.
    /// </summary>
    private void PostOpenDebugMenu(PopupName popupDefinition, Scene activeScene)
    {
        m_debugMenu = activeScene;
        Popup currentDebugMenu = GetDebugMenuPopup();

        if (currentDebugMenu != null)
        {
            int PopupCanvasSortingOrder = (int)popupDefinition.Sorting;
            int PreviousPopupCanvasSortingOrder = (PreviousPopup != null ? PreviousPopup.PopupCanvas.sortingOrder : 0);

            currentDebugMenu.PopupCanvas.sortingOrder = 
                Mathf.Max(PopupCanvasSortingOrder, PreviousPopupCanvasSortingOrder + 1);
        }
    }

    /// <summary>
    /// Does nothing for DontChange or when no UserInterfaceManager instance exists.
    /// </summary>
    public void ToggleUI(UIState state)
    {
        if (state == SceneTransitionManager.UIState.DontChange)
        {
            return;
        }

        UserInterfaceManager userInterfaceManager = SingletonInstance<UserInterfaceManager>.Instance;
        if( userInterfaceManager == null )
        {
            return;
        }
        
        userInterfaceManager.SetUIState(ToFlags(state));
    }

    /// <summary>
    /// Any state without a case, DontChange included, maps to None, so every bar is hidden.
    /// ToggleUI filters out DontChange before calling this.
    /// </summary>
    UIStateFlags ToFlags( UIState state )
    {
        UIStateFlags flags = UIStateFlags.None;

        switch (state)
        {
            case UIState.ShowOnlyTopBar:        flags = UIStateFlags.Menu | UIStateFlags.Currency | UIStateFlags.Dante | UIStateFlags.Wheel; break;
            case UIState.ShowOnlyBottomBar:     flags = UIStateFlags.BottomBar;                                                         break;
            case UIState.ShowBothBars:          flags = UIStateFlags.Menu | UIStateFlags.Currency | UIStateFlags.Dante | UIStateFlags.Wheel | UIStateFlags.BottomBar; break;
            case UIState.ShowNoBars:            flags = UIStateFlags.None;                                                              break;
            case UIState.ShowOnlyTopBarWallet:  flags = UIStateFlags.Menu | UIStateFlags.Currency | UIStateFlags.Dante;                 break;
            case UIState.ShowTopWalletAndBottomBar: flags = UIStateFlags.BottomBar | UIStateFlags.Currency | UIStateFlags.Dante;        break;
            case UIState.ShowTopCurrencyAndBottomBar:flags = UIStateFlags.Menu | UIStateFlags.Currency | UIStateFlags.Cog | UIStateFlags.BottomBar; break;
            case UIState.ShowOnlyTopBarCurrency:flags = UIStateFlags.Menu | UIStateFlags.Cog | UIStateFlags.Currency;                   break;
            case UIState.ShowOnlyTopBarCurrencyNoInteract:flags = UIStateFlags.Currency;                                                break;
            case UIState.ShowTopCurrencyAndBottomBarNoInteract: flags = UIStateFlags.Currency | UIStateFlags.BottomBar;                  break;
            case UIState.ShowTopCurrencyNoWheel: flags = UIStateFlags.Menu | UIStateFlags.Currency | UIStateFlags.BottomBar;            break;
            case UIState.ShowTopCurrencyAndBottomBarNoPoison: flags = UIStateFlags.BottomBar | UIStateFlags.Currency | UIStateFlags.Cog | UIStateFlags.CurrencyPoison | UIStateFlags.Menu; break;
        }
        return flags;
    }

    /// <summary>
    /// A type missing from both lookups falls back to ShowBothBars through PopupUIState.
    /// </summary>
    public void SetUIState(PopupType type)
    {
        ToggleUI(PopupUIState(type));
    }

    /// <summary>
    /// An unknown ScreenType is ignored with no warning.
    /// </summary>
    public void ChangeToScreen(ScreenType type, bool unloadResources = false)
    {
        string name = string.Empty;

        if (m_sceneLookup.TryGetValue(type, out name))
        {
            ChangeToScreen(name, unloadResources);
        }
    }

    /// <summary>
    /// Returns the first match in list order.
    /// </summary>
    ScreenType GetScreenTypeByName(string name)
    {
        for (int i = 0; i < m_screens.Count; ++i)
        {
            if (m_screens[i].Name == name)
            {
                return m_screens[i].Type;
            }
        }

        DKCLog.Warning("Could not find ScreenType with name {0}.", name);
        return ScreenType.None;
    }

    /// <summary>
    /// Popups are searched before sections. A null or unknown name gives None.
    /// </summary>
    PopupType GetPopupTypeByName(string name)
    {
        if (name != null)
        {
            for (int i = 0; i < m_popups.Count; ++i)
            {
                if (m_popups[i].Name == name)
                {
                    return m_popups[i].Type;
                }
            }

            for (int i = 0; i < m_sections.Count; ++i)
            {
                if (m_sections[i].Name == name)
                {
                    return m_sections[i].Type;
                }
            }
        }

        return PopupType.None;
    }

    /// <summary>
    /// A popup type that isn't on the stack is ignored silently by ClosePopup. A section type
    /// closes only when it is the current section.
    /// </summary>
    public void ClosePopupOrSection(PopupType type)
    {
        PopupName definition;

        if (m_popupLookup.TryGetValue(type, out definition))
        {
            ClosePopup(definition.Name);
        }
        else if (m_currentSectionType == type)
        {
            CloseSection();
        }
        else
        {
            DKCLog.Warning("Tried to close Popup {0} but it doesn't exist.", type);
        }
    }

    public UIState PopupUIState(PopupType popupType)
    {
        PopupName popupName;
        if (m_popupLookup.TryGetValue(popupType, out popupName))
        {
            return popupName.UIState;
        }
        if (m_sectionLookup.TryGetValue(popupType, out popupName))
        {
            return popupName.UIState;
        }
        return UIState.ShowBothBars;
    }

    /// <summary>
    /// Called after the stack has been popped, so GetPreviousUIState sees only what remains. The
    /// indexer expects the name to map to a type in m_popupLookup; a missing key throws
    /// KeyNotFoundException.
    /// </summary>
    void PopupClosed(string sceneName)
    {
        PopupType type = GetPopupTypeByName(sceneName);

        OnPopupClosed(type);

        UIState previousState = GetPreviousUIState();
        ToggleUI(previousState);
        
        if (m_popupLookup[type].IsOpaque)
        {
            SingletonInstance<Cameras>.Instance.EnvironmentCamera.enabled = true;
            SingletonInstance<Cameras>.Instance.UICamera.clearFlags = CameraClearFlags.Nothing;
        }
    }

    /// <summary>
    /// The same as PopupClosed for sections. The key looked up must be in m_sectionLookup.
    /// </summary>
    void SectionExited(string sceneName, bool toggleUI)
    {
        PopupType type = GetPopupTypeByName(sceneName);

        OnSectionExited(type);

        if (toggleUI)
        {
            UIState state = GetPreviousUIState();
            ToggleUI(state);
        }

        if (m_sectionLookup[type].IsOpaque)
        {
            SingletonInstance<Cameras>.Instance.EnvironmentCamera.enabled = true;
            SingletonInstance<Cameras>.Instance.UICamera.clearFlags = CameraClearFlags.Nothing;
        }
    }

    /// <summary>
    /// Walks the stack from the top and returns the first popup state that isn't DontChange. For
    /// example, [A(ShowNoBars), B(DontChange)] gives ShowNoBars. After that it tries the section,
    /// then ShowBothBars.
    /// </summary>
    UIState GetPreviousUIState()
    {
        for (int i = m_popUpStack.Count - 1; i >= 0; --i)
        {
            for (int j = 0; j < m_popups.Count; ++j)
            {
                PopupName popup = m_popups[j];
                if (popup.Name == m_popUpStack[i].name &&
                    popup.UIState != UIState.DontChange)
                {
                    return popup.UIState;
                }
            }
        }

        // CloseCurrentSection clears m_currentSectionType before calling SectionExited, so a
        // closing section never supplies its own state here.
        if (m_currentSectionType != PopupType.None)
        {
            if (m_currentSectionType == PopupType.PvPHub)
            {
                // GetCurrentPopup checks the top popup before the section and logs a warning when
                // neither is a PvPHubPopup.
                PvPHubPopup pvpPopup = GetCurrentPopup<PvPHubPopup>();
                if (pvpPopup != null &&
                    pvpPopup.CurrentPage == PvPHubPopup.Page.AttackerPicker)
                {
                    return UIState.ShowNoBars;
                }
            }

            return m_sectionLookup[m_currentSectionType].UIState;
        }

        return UIState.ShowBothBars;
    }
    
    /// <summary>
    /// Acts as a toggle. Hiding goes through BackPressed, which acts on whatever is topmost. A
    /// custom back handler that consumes the press gives FailedToHide, and when the type matches
    /// the section while a popup sits above it, the popup is what closes.
    /// </summary>
    public ShowOrHidePopupResult ShowOrHidePopup(PopupType type)
    {
        ShowOrHidePopupResult result = ShowOrHidePopupResult.FailedToShow;

        if (m_currentSectionType == type ||
            m_currentPopupType == type)
        {
            BackPressedResult backResult = BackPressed();
            if (backResult == BackPressedResult.PopupPopped ||
                backResult == BackPressedResult.SectionExited)
            {
                result = ShowOrHidePopupResult.Hidden;
            }
            else
            {
                result = ShowOrHidePopupResult.FailedToHide;
            }

            if (result == ShowOrHidePopupResult.Hidden)
            {
                EnterDungeon();
            }
        }
        else
        {
            ShowPopupResult showResult = ShowPopup(type);
            if (showResult == ShowPopupResult.Shown)
            {
                result = ShowOrHidePopupResult.Shown;
            }
            else
            {
                result = ShowOrHidePopupResult.FailedToShow;
            }
        }
        return result;
    }

    /// <summary>
    /// Fires OnSectionEntered with None only when no popup is current.
    /// </summary>
    public void EnterDungeon()
    {
        if (m_currentPopup == null)
        {
            OnSectionEntered( PopupType.None );
        }
    }
    /// <summary>
    /// Takes whichever popup is current once loading ends, and relies on it being the one just
    /// shown.
    /// </summary>
    public IEnumerator ShowAndWaitOnPopup(PopupType type)
    {
        yield return LoadPopupAysnc( type );

        Popup p = GetCurrentPopup<Popup>();
        yield return p.WaitForClose();
    }

    /// <summary>
    /// On confirmation it refreshes notifications and saves the profile, waits one frame and then
    /// kills the process. Otherwise the coroutine just ends.
    /// </summary>
    IEnumerator ExitApp()
    {
        yield return ShowAndWaitOnPopup( PopupType.ExitConfirmation );

        if (ExitConfirmationPopup.PopupResult == ExitConfirmationPopup.Result.Confirm)
        {
            ManagerCollection.Get<NotificationsManager>().RefreshNotifications();
            SingletonInstance<Profile>.Instance.SaveAll();

            yield return null;
            Process.GetCurrentProcess().Kill();
            yield break;
        }
    }

    /// <summary>
    /// Matches by scene name, from the top of the stack down.
    /// </summary>
    bool IsPopupAlreadyInStack(string screenName)
    {
        {
            bool result = false;
            for (int i = m_popUpStack.Count - 1; i >= 0; i--)
            {
                if (m_popUpStack[i].name == screenName)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Closes popups without activation until the target is second from the top, then closes the
    /// one above it with full activation. The target is left on top, and the method returns true.
    /// If the target is missing, the loop runs down to one popup and the final call closes that
    /// too, leaving the stack empty.
    /// </summary>
    bool ClosePopupsUntilSpecificPopupIsFound(string screenName)
    {
        bool result = false;
        while (m_popUpStack.Count > 1)
        {
            int index = m_popUpStack.Count - 2;
            if (m_popUpStack[index].name == screenName)
            {
                result = true;
                break;
            }
            CloseTopPopup();
        }
        CloseTopPopupAndLoadNextSceneDown();
        return result;
    }

    /// <summary>
    /// Uses CloseTopPopup, so each popup fires PopupClosed and a UI toggle, but the active scene
    /// doesn't change.
    /// </summary>
    void PopAllPopups()
    {
        while (m_popUpStack.Count > 0)
        {
            CloseTopPopup();
        }
    }

    /// <summary>
    /// For example, with [A,B,C], ClosePopup(A) closes C and B through
    /// ClosePopupsUntilSpecificPopupIsFound, then closes A. The final CloseTopPopup doesn't change
    /// the active scene or call OnPopupFocused.
    /// </summary>
    public void ClosePopup( string screenName )
    {
        if (!IsPopupAlreadyInStack(screenName))
        {
            return;
        }
        if (m_popUpStack[m_popUpStack.Count - 1].name != screenName)
        {
            ClosePopupsUntilSpecificPopupIsFound(screenName);
        }
        CloseTopPopup();
    }

    public void CloseSection()
    {
        CloseCurrentSection();
    }
    
    /// <summary>
    /// Popups are closed first. By the time the section closes, the stack is empty and the section
    /// type is cleared, so the UI resolves to ShowBothBars.
    /// </summary>
    public void CloseEverything()
    {
        PopAllPopups();
        CloseCurrentSection();
    }

    /// <summary>
    /// Loads with no pre-load callback and no in-progress check.
    /// </summary>
    void ShowDebugMenu(PopupName definition, Action<PopupName, Scene> callback)
    {
        StartCoroutine(ChangeScene(definition.Name, definition, callback));
    }

    public void CloseDebugMenu()
    {
        if (m_debugMenu.isLoaded)
        {
            // The next scene down is made active before the menu unloads, and the menu name goes
            // to PopupClosed.
            ActivateNextPopupSceneDownFromTop();
            SceneManager.UnloadSceneAsync(m_debugMenu);
            PopupClosed(m_debugMenu.name);
        }
    }

    public Popup GetDebugMenuPopup()
    {
        return GetPopupFromScene(m_debugMenu);
    }

    /// <summary>
    /// The top popup is tried before the section. A null result comes with a logged warning.
    /// </summary>
    public T GetCurrentPopup<T>() where T:Popup
    {
        if(m_currentPopup is T)
        {
            return m_currentPopup as T;
        }
        else if(m_currentSectionObject is T)
        {
            return m_currentSectionObject as T;
        }

        DKCLog.Warning("Tried to get Popup of type {0} but it isn't the current Popup", typeof(T).ToString());
        return null;
    }

    /// <summary>
    /// Returns false when a load is running or the screen is already current. The new screen loads
    /// additively, and UnloadScreen is the separate call that removes a scene by name.
    /// </summary>
    public bool ChangeToScreen(string screenName, bool unloadResources = false)
    {
        if (m_isLoadInProgress || m_currentScreenName == screenName)
        {
            return false;
        }

        if(unloadResources)
        {
            Resources.UnloadUnusedAssets();
        }

        StartCoroutine(ChangeScene<int>(screenName, 0, PostLoadScene));
        return true;
    }

    IEnumerator ChangeScene<T>(string screenName, T data, Action<T, Scene> callback)
    {
        // Runs for every load, popup and section loads included. The current name only changes in
        // PostLoadScene.
        m_previousScreenName = m_currentScreenName;
        // The callback below runs while this flag is still true, so a ShowPopup or ChangeToScreen
        // called from inside it, or from events it raises, is refused.
        m_isLoadInProgress = true;

        m_sceneLoadOperation = SceneManager.LoadSceneAsync(screenName, LoadSceneMode.Additive);

        yield return m_sceneLoadOperation;

        // The scene is found by name once the additive load finishes, then made active before the
        // callback reads it.
        Scene activeScene = SceneManager.GetSceneByName(screenName);
        SceneManager.SetActiveScene(activeScene);

        if (callback != null)
        {
            callback(data, activeScene);
        }
        m_isLoadInProgress = false;
    }

    /// <summary>
    /// Does nothing for an empty name or a scene that SceneManager can't find by name.
    /// </summary>
    public void UnloadScreen(string name)
    {
        if (string.IsNullOrEmpty(name) || !SceneManager.GetSceneByName(name).IsValid())
        {
            return;
        }

        SceneManager.UnloadSceneAsync(name);
    }

    /// <summary>
    /// Returns the first Popup on an active root object. Failing that, it returns the first Popup
    /// on an inactive root, or null. Each root Popup object visited has its AnniversaryOnly
    /// refreshed before its activity is checked.
    /// </summary>
    Popup GetPopupFromScene(Scene newScene)
    {
        if (newScene.isLoaded)
        {
            Popup popupScript = null;

            GameObject[] sceneRootItems = newScene.GetRootGameObjects();

            for (int i = 0; i < sceneRootItems.Length; ++i)
            {
                GameObject gameObject = sceneRootItems[i];

                Popup rootPopup = gameObject.GetComponent<Popup>();

                if (rootPopup != null)
                {
                    AnniversaryOnly anniversaryOnly = gameObject.GetComponent<AnniversaryOnly>();
                    if (anniversaryOnly != null)
                    {
                        anniversaryOnly.Refresh();
                    }

                    if ( gameObject.activeInHierarchy )
                    {
                        return rootPopup;
                    }
                    else if ( popupScript == null ) //circumstance where isn't enabled
                    {
                        popupScript = rootPopup;
                    }
                }
            }

            return popupScript;
        }

        // An unloaded scene logs an error and yields null.
        DKCLog.Error("Tried to get main script for Popup {0} but the scene isn't loaded", newScene.name);
        return null;
    }

    void CloseTopPopupAndLoadNextSceneDown()
    {
        // The scene below is made active before the top popup unloads, so the popup's removal
        // never leaves an unloaded scene active.
        Scene nextPopup = ActivateNextPopupSceneDownFromTop();

        CloseTopPopup();

        // Focus goes to the new top popup if it is a different object. Otherwise it goes to the
        // section when one exists.
        if (m_currentPopup != null && m_currentPopup != m_previousPopup)
        {
            m_currentPopup.OnPopupFocused();
        }
        else if (m_currentSectionObject != null)
        {
            m_currentSectionObject.OnPopupFocused();
        }

        // Every root object of the now-visible scene gets OnSceneRegainedFocus, with no receiver
        // required.
        SendSceneRegainedFocusMessage(nextPopup);
    }

    /// <summary>
    /// Doesn't alter the stack. It picks the scene below the top; with one popup or none, it picks
    /// the section scene, or the screen scene when there is no section. For example, [A,B] gives A.
    /// </summary>
    Scene ActivateNextPopupSceneDownFromTop()
    {
        Scene nextPopup;
        if (m_popUpStack.Count > 1)
        {
            nextPopup = m_popUpStack[m_popUpStack.Count - 2];

            m_currentPopUpName = nextPopup.name;
            m_currentPopupType = string.IsNullOrEmpty(m_currentPopUpName) ? PopupType.None : GetPopupTypeByName(m_currentPopUpName);
        }
        else
        {
            //this is the last popup in the stack
            m_currentPopUpName = string.Empty;
            m_currentPopupType = string.IsNullOrEmpty(m_currentPopUpName) ? PopupType.None : GetPopupTypeByName(m_currentPopUpName);

            if (string.IsNullOrEmpty(m_currentSectionName))
            {
                nextPopup = SceneManager.GetSceneByName(m_currentScreenName);
            }
            else
            {
                nextPopup = SceneManager.GetSceneByName(m_currentSectionName);
            }
        }

        // SetActiveScene is only valid on a loaded scene, so unloaded scenes are returned without
        // being activated.
        if (nextPopup.isLoaded)
        {
            SceneManager.SetActiveScene(nextPopup);
        }

        return nextPopup;
    }

    /// <summary>
    /// The unload is asynchronous, but the stack and current-popup fields change immediately,
    /// before PopupClosed reads them.
    /// </summary>
    void CloseTopPopup()
    {
        if (m_popUpStack.Count == 0)
        {
            return;
        }

        Scene popup = m_popUpStack[m_popUpStack.Count - 1];
        string sceneName = popup.name;

        SceneManager.UnloadSceneAsync(popup);

        m_popUpStack.RemoveAt(m_popUpStack.Count - 1);
        m_previousPopup = m_currentPopup;

        if (m_popUpStack.Count > 0)
        {
            Scene nextPopup = m_popUpStack[m_popUpStack.Count - 1];
            m_currentPopup = GetPopupFromScene(nextPopup);
            m_currentPopUpName = nextPopup.name;
            m_currentPopupType = string.IsNullOrEmpty(m_currentPopUpName) ? PopupType.None : GetPopupTypeByName(m_currentPopUpName);
        }
        else
        {
            m_currentPopUpName = string.Empty;
            m_currentPopupType = PopupType.None;
            m_currentPopup = null;
        }

        PopupClosed(sceneName);
    }

    void CloseCurrentSection(bool toggleUI = true)
    {
        // A default Scene is not loaded, so with no section open this does nothing.
        if (m_currentSectionScene.isLoaded)
        {
            string sceneName = m_currentSectionScene.name;

            SceneManager.UnloadSceneAsync(m_currentSectionScene);

            // Fields are reset before SectionExited so that GetPreviousUIState ignores the closing
            // section.
            m_currentSectionScene = new Scene();
            m_currentSectionObject = null;
            m_currentSectionType = PopupType.None;
            m_currentSectionName = string.Empty;

            SectionExited(sceneName, toggleUI);

            // Control returns to the screen scene rather than to any popup.
            if(!string.IsNullOrEmpty(m_currentScreenName))
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(m_currentScreenName));
            }
        }
    }
    
    /// <summary>
    /// Unloaded or default scenes are skipped.
    /// </summary>
    void SendSceneRegainedFocusMessage(Scene scene)
    {
        if (!scene.isLoaded)
        {
            return;
        }

        GameObject[] sceneRootItems = scene.GetRootGameObjects();
        for (int i = 0; i < sceneRootItems.Length; ++i)
        {
            sceneRootItems[i].SendMessage("OnSceneRegainedFocus", SendMessageOptions.DontRequireReceiver);
        }
    }
}

/*
 * Drives the top bar over the environment view. It shows the current location's name, or a
 * placeholder for locations not yet unlocked, and it highlights the left or right navigation arrow
 * toward environments with active raids. While enabled it subscribes to environment, language and
 * raid events, and each of them rebuilds the navigation UI; OnDisable removes the same handlers.
 * Every frame, Update polls the missions button and passes a change in its call-to-action state to
 * the animator. SetState shows or hides the bar together with the limited-time offer display.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopBarInEnvironmentLayer : MonoBehaviour
{
    [Header("Containers")]
    [SerializeField] private LimitedTimeOfferDisplay m_limitedTimeOffer;
    [SerializeField] GameObject[] m_otherContainers;
    
    
    [Header("Navigation Bar")]
    [SerializeField] private Text m_navigationName;
    [SerializeField] private GameObject m_navigationUnknownName;
    [SerializeField] DKCButton m_navigationLeftButton;
    [SerializeField] DKCButton m_navigationRightButton;

    [Header("Limited Time Offer")]
    [SerializeField] private LimitedTimeOfferDisplay m_limitedTimeOfferDisplay;

    [Header("Missions Button")]
    [SerializeField] DKCButton m_missionsButton;

    TopBarState m_state;

    Animator m_animator;

    bool m_isMissionCta = false;

    void OnEnable()
    {
        EnvironmentManager.Instance.OnEnvironmentIndexChanged += EnvironmentChanged;
        MelriLor.Localisation.Localisation.OnLanguageChangedEvent += LanguageChanged;
        App.RaidManager.OnRaidEnded += OnRaidEnded;
        App.RaidManager.OnRaidStarted += OnRaidStarted;

        m_animator = GetComponent<Animator>();
        if (App.PresentManager.SpellController.ActiveSpells.Count > 0)
            m_animator.SetBool("CourierEffectActive", true);
        else
            m_animator.SetBool("CourierEffectActive", false);

        RefreshNavigationUI();
        // This seeds the cached flag that Update compares against. The animator bool is only
        // written when that comparison differs.
        m_isMissionCta = m_missionsButton.CurrentState != DKCButton.ButtonStates.CTA;
    }

    void OnDisable()
    {
        EnvironmentManager.Instance.OnEnvironmentIndexChanged -= EnvironmentChanged;
        MelriLor.Localisation.Localisation.OnLanguageChangedEvent -= LanguageChanged;
        App.RaidManager.OnRaidStarted -= OnRaidStarted;
        App.RaidManager.OnRaidEnded -= OnRaidEnded;
    }

    public void SetState(TopBarState state)
    {
        m_state = state;

        switch (m_state)
        {           
            case TopBarState.ShowAll:
                this.Show();
                m_limitedTimeOfferDisplay.Show();
                break;
            // ShowOnlyWallet falls through to HideAll, so the bar and the offer display are hidden
            // in both cases.
            case TopBarState.ShowOnlyWallet:
            case TopBarState.HideAll:
                this.Hide();
                m_limitedTimeOfferDisplay.Hide();
                break;
            default:
                DKCLog.Error("Unknown TopbarState: " + state.ToString());
                break;
        }
    }

    void Start()
    {
        SetState(TopBarState.ShowAll);
        EnvironmentChanged();

        // Sets the courier-effect animator bool from whether any spells are active, the same check
        // OnEnable makes.
        var animator = GetComponent<Animator>();
        if(App.PresentManager.SpellController.ActiveSpells.Count > 0)
            animator.SetBool("CourierEffectActive", true);
        else
            animator.SetBool("CourierEffectActive", false);
    }

    void Update()
    {
        // The animator is touched only when the CTA state flips, not every frame.
        var newState = m_missionsButton.CurrentState == DKCButton.ButtonStates.CTA;
        if(m_isMissionCta != newState)
        {
            m_animator.SetBool("MissionCTA", newState);
            m_isMissionCta = newState;
        }
    }

    void RefreshNavigationUI()
    {
        var index = EnvironmentManager.CurrentEnvironmentIndex;
        // The location name is shown only when the current index is no higher than the number of
        // unlocked generator groups; otherwise the unknown-name placeholder is shown.
        if (index <= ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().GeneratorGroupsUnlocked)
        {
            m_navigationName.SetVisible(true);
            m_navigationUnknownName.SetVisible(false);
            m_navigationName.SetLocalisedText(LocalisationStrings.GetLocationNameNumbered(EnvironmentManager.CurrentEnvironmentIndex));
        }
        else
        {
            m_navigationName.SetVisible(false);
            m_navigationUnknownName.SetVisible(true);
        }

        // Both arrows are reset to Normal first, so only raids found in the loop below leave an
        // arrow in the CTA state.
        m_navigationLeftButton.SetState(DKCButton.ButtonStates.Normal);
        m_navigationRightButton.SetState(DKCButton.ButtonStates.Normal);

        var totalEnvs = 4;
        var pointing = App.RaidManager.ActiveRaids();

        while (pointing.MoveNext())
        {
            var pointingEnv = pointing.Current.Environment.Index;
            if (pointingEnv == index)
                continue;

            // Works out the ring distance in each direction, wrapping around totalEnvs. Example:
            // at index 0 with a raid in environment 3, relative = (0-3+4)%4 = 1 and relative2 =
            // (4-0+3)%4 = 3, so the left arrow is highlighted.
            var relative = (index - pointingEnv + totalEnvs) % totalEnvs;
            var relative2 = (totalEnvs - index + pointingEnv) % totalEnvs;

            // Ties go to the left arrow. Several raids can light both arrows.
            if (relative <= relative2)
                m_navigationLeftButton.SetState(DKCButton.ButtonStates.CTA);
            else
                m_navigationRightButton.SetState(DKCButton.ButtonStates.CTA);
        }
    }

    public void OnSettingsClicked()
    {
        App.SceneManager.ShowOrHidePopup(PopupType.Settings);
    }

    public void OnPlayServicesClicked()
    {
        App.SceneManager.ShowOrHidePopup(PopupType.PlayServices);
    }

    public void MissionsButtonPressed()
    {
        App.SceneManager.ShowOrHidePopup(PopupType.Mission);
    }

    public void NavigationRightPressed()
    {
        EnvironmentTransitionAnimator.Instance.TransitionRight();
    }

    public void NavigationLeftPressed()
    {
        EnvironmentTransitionAnimator.Instance.TransitionLeft();
    }

    /// <summary>
    /// A language change re-runs the same refresh so that the localised location name is set again.
    /// </summary>
    void LanguageChanged()
    {
        EnvironmentChanged();
    }

    void EnvironmentChanged()
    {             
        RefreshNavigationUI();
    }

    public void OnRaidStarted(Raid raid)
    {
        RefreshNavigationUI();
    }

    public void OnRaidEnded(Raid raid)
    {
        RefreshNavigationUI();
    }

    public void OnHardCurrencyClicked()
    {
        App.SceneManager.ShowOrHidePopup(PopupType.Store);
    }
}

/*
 * Fills a popup panel with one defender's frame, rarity, status, duplicates, stats, skills and
 * health, and sets the level-up button to match the defender's state. Initialise must run before
 * the button handlers, because they use the defender it stores. A successful level-up spends soft
 * currency and then calls Initialise again with the level-up flag, which redraws every child
 * display. The jump button moves the environment view to the room the defender is assigned to and
 * closes the management popup.
 */
using Clicker.Core.Localisation;
using DK;
using DKCoroutines;
using UI.Dungeons;
using UnityEngine;
using UnityEngine.UI;

public class MonsterCollectionInfoPanel : MonoBehaviour
{
    RectTransform m_rectTransform;
    MonsterCollectionDungeon m_parentDungeon;
    LayoutElement m_layout;
    [SerializeField] MonsterFrameDisplay m_frameDisplay;
    [SerializeField] MonsterCellDuplicateDisplay m_duplicateDisplay;
    [SerializeField] MonsterRarityImage m_rarityDisplay;
    [SerializeField] MonsterStatus m_statusDisplay;
    [SerializeField] MonsterSkillsDisplay m_skillsDisplay;
    [SerializeField] MonsterStatsDisplay m_statsDisplay;
    [SerializeField] MonsterHealthDisplay m_healthDisplay;
    [SerializeField] Animator m_levelUpAnimator;

    Defender m_defender;

    public bool IsActive { get; set; }

    [Header("UI")]
    [SerializeField] DKCButton m_promoteButton;        
    [SerializeField] GameObject m_maxButton;
    [SerializeField] MonsterRarityImage m_rarityTab;
    [SerializeField] GameObject m_needMoreDuplicates;
    [SerializeField] GameObject m_levelUpNA;
    [SerializeField] GameObject m_jumpToButton;

    public Defender Defender { get { return m_defender; } }

    /// <summary>
    /// Both component getters look up their component on first access and reuse the cached
    /// reference afterwards.
    /// </summary>
    public RectTransform RectTransform { get { return m_rectTransform ?? (m_rectTransform = GetComponent<RectTransform>()); } }

    public LayoutElement LayoutElement { get { return m_layout ?? (m_layout = GetComponent<LayoutElement>()); } }

    public MonsterCollectionDungeon ParentDungeon { get { return m_parentDungeon; } }

    void OnEnable()
    {
        App.SoundManager.PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);        
    }

    public void Initialise(Defender defender, bool isLevelUp = false)
    {
        m_defender = defender;
        m_defender.ClearNewFlag();

        // The parent dungeon is looked up again on every call, so the panel picks up a new parent
        // if it has been reparented.
        m_parentDungeon = GetComponentInParent<MonsterCollectionDungeon>();

        m_frameDisplay.SetDefender(m_defender, -1, isLevelUp);
        m_rarityTab.SetRarity(m_defender.Definition.Rarity);
        m_statusDisplay.SetDefender(m_defender);
        m_duplicateDisplay.Initialise(m_defender);
        // Assigned defenders get their stats shown in the monster-management context, and
        // unassigned ones in the collection-viewing context.
        m_statsDisplay.SetDefender(m_defender, m_defender.IsAssigned() ? Character.DungeonOfInterest.MonsterManagementSelected : Character.DungeonOfInterest.ViewingCollection);
        m_skillsDisplay.SetDefender(m_defender);
        m_healthDisplay.SetDefender(m_defender);
        m_rarityDisplay.SetRarity(m_defender.Definition.Rarity);

        // The checks run in priority order: busy first, then able to level up, then maxed out,
        // then "needs more duplicates". A busy defender keeps a disabled promote button even if it
        // could otherwise level up. The busy branch does not change whether the promote or max
        // button is active, so the panel keeps whatever was set on an earlier call.
        if (m_defender.IsBusy())
        {
            m_promoteButton.SetState(DKCButton.ButtonStates.Disabled);
            m_levelUpNA.SetActive(true);
            m_needMoreDuplicates.SetActive(false);
        }
        else if (m_defender.CanLevelUp())
        {
            m_promoteButton.gameObject.SetActive(true);
            m_maxButton.SetActive(false);
            m_promoteButton.SetState(DKCButton.ButtonStates.Normal);
            // In this state the promote button's label shows the gold cost of the next level.
            m_promoteButton.SetSpecifiedText(m_defender.GetLevelData().LevelUpGoldCost.CurrencyToString());
        }
        else if (m_defender.IsLevelMaxed())
        {
            m_promoteButton.gameObject.SetActive(false);
            m_maxButton.SetActive(true);
        }
        else
        {
            m_promoteButton.gameObject.SetActive(true);
            m_maxButton.SetActive(false);
            m_promoteButton.SetState(DKCButton.ButtonStates.Disabled);
            // This branch is only reached when IsLevelMaxed was false above.
            m_levelUpNA.SetActive(m_defender.IsLevelMaxed());
            m_needMoreDuplicates.SetActive(!m_defender.IsLevelMaxed());
        }

        // The jump button appears only for defenders assigned somewhere.
        m_jumpToButton.SetActive(m_defender.IsAssigned());

        MelriLor.Core.Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.Social, Tracking.Button.AbleToAccessButton);
    }

    public void OnLevelupClicked()
    {
        // The check is repeated here because the defender's state may have changed since the
        // button was last set.
        if(m_defender.CanLevelUp())
        {
            var wallet = Profile.Instance.GetWallet(Currency.SoftCurrency);
            double cost = m_defender.GetLevelData().LevelUpGoldCost;

            if(wallet.CanAfford(cost))
            {
                // Currency is spent before LevelUp is called. The panel is then rebuilt with
                // isLevelUp set, so the frame display receives the level-up flag, and the
                // animation is triggered last.
                wallet.Spend(cost, EconomyTracking.Context.Monster_Leveling);
                m_defender.LevelUp();
                Initialise(m_defender, true);
                App.SoundManager.PlaySoundType(SFXAudioKey.UI_Button_MonsterUpgrade);
                m_levelUpAnimator.SetTrigger("LevelUp");
            }
            else
            {
                // If the player can't afford it, nothing is spent; only the not-enough-gold popup
                // and a generic click sound play.
                App.SceneManager.ShowPopup(PopupType.NotEnoughGold);
                App.SoundManager.PlaySoundType(SFXAudioKey.UI_Button_Generic);
            }
        }
    }
    
    public void OnJumpToClicked()
    {
        // Skips when either index is negative, so unplaced defenders do nothing. Otherwise it
        // changes environment before jumping, because the room index is used within the new
        // environment.
        if(m_defender.EnvironmentIndex >= 0 && m_defender.RoomIndex >= 0)
        {
            EnvironmentManager.Instance.ChangeEnvironment(m_defender.EnvironmentIndex);
            EnvironmentManager.Instance.JumpToRoom(m_defender.RoomIndex);
            App.SceneManager.ClosePopupOrSection(PopupType.MonsterManagement);
        }
    }

    public void _Share()
    {
        App.Get<DKCShareManager>().ShareCharacter(m_defender);
    }
}

/*
 * Shows, for one room, either its assigned defender's portrait or a select button. It also shows a
 * revive offer when that defender is down and a trap-recharge offer when the room's trap runs low.
 * RoomUI calls Unregister then Initialise on every environment change, and the defense setup
 * manager's defender and trap events then decide whether each change concerns this room. Refresh
 * rebuilds both halves from the current defender, trap and raid-visit flag, while Update polls the
 * visible panels each frame to keep their countdowns and prices current. Neither offer shows after
 * a raid visit or during PvP defense setup.
 */
using MelriLor;
using UnityEngine;
using UnityEngine.UI;

public class RoomUIDefenderStatus : MonoBehaviour
{
    [Header("Revive")]
    [SerializeField] private GameObject m_reviveContainer;
    [SerializeField] private Text m_reviveTimeText;
    [SerializeField] private DKCButton m_reviveCostButton;

    [Header("Spell")]
    [SerializeField] private SpellButton m_spellButton;

    [SerializeField]
    [Header("DefenderButton")]
    private GameObject m_defenderSelectButtonContainer;
    [SerializeField] private GameObject m_defenderButtonPlusCTA;

    [SerializeField]
    [Header("Portrait")]
    private GameObject m_portraitContainer;
    [SerializeField] private UberButton m_openSelectionButton;
    [SerializeField] private Image m_portraitImage;
    [SerializeField] private MelriLor.Localisation.LocaliseImage m_portraitImageLocalised;

    [SerializeField]
    [Header("Restore Trap Charges")]
    private GameObject m_trapChargesContainer;
    [SerializeField] private Text m_trapChargesRestoreTimeText;
    [SerializeField] private DKCButton m_trapChargesCostButton;

    private Defender m_currentDefender;
    private Trap m_currentTrap;
    private Clicker.Core.CurrencyGenerator m_generator;
    private bool m_hasBeenVisitedByRaid;
    /// <summary>
    /// m_showTrapChargeRevive is whether the recharge panel is shown. m_autoShowTrapChargeRevive
    /// arms a one-time automatic opening when charges fall to the threshold, and TrapChargesChanges
    /// re-arms it once charges climb back to the threshold.
    /// </summary>
    private bool m_showTrapChargeRevive;
    private bool m_autoShowTrapChargeRevive = true;
    /// <summary>
    /// These hold the last values written to the panels. Text is rebuilt only when a polled value
    /// differs from them, and -1 is the starting value.
    /// </summary>
    private int m_lastKnownReviveSeconds = -1;
    private int m_lastKnownReviveCost = -1;
    private int m_lastKnownTrapRestoreSeconds = -1;
    private int m_lastKnownTrapRestoreCost = -1;
    private bool m_isInteractablePortrait = true;

    /// <summary>
    /// Falls back to a LocaliseImage on the portrait image when none is assigned in the inspector.
    /// </summary>
    private void Awake()
    {
        if(m_portraitImageLocalised == null && m_portraitImage != null)
        {
            m_portraitImageLocalised = m_portraitImage.GetComponent<MelriLor.Localisation.LocaliseImage>();
        }
    }

    /// <summary>
    /// The manager subscriptions made here are undone only by Unregister, so callers must pair the
    /// two. The trap's charge handler is removed before being re-added so it is attached once.
    /// </summary>
    public void Initialise(Clicker.Core.CurrencyGenerator generator)
    {
        m_generator = generator;

        m_openSelectionButton.gameObject.RequireComponent<TutorialVisualTarget>().SetTargetId("room_assign_" + generator.Index);

        ManagerCollection.Get<CharacterManager>().OnNewStatusChanged += HandleNewDefender;
        ManagerCollection.Get<DefenseSetupManager>().OnDefenderAssigned += OnDefenderChanged;
        ManagerCollection.Get<DefenseSetupManager>().OnTrapAssigned += OnTrapChanged;

        if (m_currentTrap != null)
        {
            m_currentTrap.ChargesChanged -= TrapChargesChanges;
            m_currentTrap.ChargesChanged += TrapChargesChanges;
        }
    }

    public void Unregister()
    {
        ManagerCollection.Get<CharacterManager>().OnNewStatusChanged -= HandleNewDefender;
        ManagerCollection.Get<DefenseSetupManager>().OnDefenderAssigned -= OnDefenderChanged;
        ManagerCollection.Get<DefenseSetupManager>().OnTrapAssigned -= OnTrapChanged;

        if (m_currentTrap != null)
        {
            m_currentTrap.ChargesChanged -= TrapChargesChanges;
        }
    }

    private void OnDestroy()
    {
        if (m_currentTrap != null)
        {
            m_currentTrap.ChargesChanged -= TrapChargesChanges;
        }
    }

    /// <summary>
    /// Each panel is polled only while its container is active.
    /// </summary>
    public void Update()
    {
        UpdateReviveStatus();
        UpdateTrapChargeStatus();
    }

    /// <summary>
    /// The cost is re-read only when the shown seconds change, not on every frame.
    /// </summary>
    private void UpdateReviveStatus()
    {
        if (m_reviveContainer.activeSelf)
        {
            int secondsToRevive = m_currentDefender.DetermineTimeToRevive();
            if (secondsToRevive != m_lastKnownReviveSeconds)
            {
                m_lastKnownReviveSeconds = secondsToRevive;
                m_reviveTimeText.text = TimeFormatter.TimeToString(secondsToRevive);

                int cost = m_currentDefender.DetermineCostToReviveNow();
                if (cost != m_lastKnownReviveCost)
                {
                    m_lastKnownReviveCost = cost;
                    m_reviveCostButton.SetSpecifiedText(cost.ToString());
                }
            }
        }
    }

    private void UpdateTrapChargeStatus()
    {
        if (m_trapChargesContainer.activeSelf)
        {
            // Uses the same polling as the revive panel, for the time and price needed to fully
            // recharge the trap.
            int secondsToRevive = m_currentTrap.CalculateRemainingSecondsToFullyRecharge();
            if (secondsToRevive != m_lastKnownTrapRestoreSeconds)
            {
                m_lastKnownTrapRestoreSeconds = secondsToRevive;
                m_trapChargesRestoreTimeText.text = TimeFormatter.TimeToString(secondsToRevive);

                int cost = m_currentTrap.CalculateTotalRechargePrice();
                if (cost != m_lastKnownTrapRestoreCost)
                {
                    m_lastKnownTrapRestoreCost = cost;
                    m_trapChargesCostButton.SetSpecifiedText(cost.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Refreshes only on a real change of the flag.
    /// </summary>
    public void SetHasBeenVisitedByRaidState(bool visited)
    {
        if (m_hasBeenVisitedByRaid != visited)
        {
            m_hasBeenVisitedByRaid = visited;
            Refresh();
        }
    }

    public void EnablePortraitSelect(bool state)
    {
        if(m_isInteractablePortrait != state)
        {
            m_openSelectionButton.interactable = state;
            m_isInteractablePortrait = state;
        }
    }

    /// <summary>
    /// Handles three cases. If the defender now stands in this room, it is adopted. If the event
    /// names this room but the defender is null or elsewhere, the room is cleared. Otherwise the
    /// event is for another room, and an empty room still refreshes because its plus prompt depends
    /// on whether any owned defender is unassigned.
    /// </summary>
    public void OnDefenderChanged(Defender defender, int environmentIndex, int roomIndex)
    {
        if (defender != null && defender.GetActiveEnvironmentIndex() == m_generator.List.Index && defender.GetActiveRoomIndex() == m_generator.Index)
        {
            m_currentDefender = defender;
            Refresh();
        }
        else if (environmentIndex == m_generator.List.Index && roomIndex == m_generator.Index)
        {
            m_currentDefender = null;
            Refresh();
        }
        else if (m_currentDefender == null)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Matches the trap against the setup's assignment for this room rather than the event indices.
    /// The charge handler moves with the trap, so only the current trap's charges reach
    /// TrapChargesChanges.
    /// </summary>
    public void OnTrapChanged(Trap trap, int environmentIndex, int roomIndex)
    {
        DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();

        if (trap != null && trap == setup.GetAssignedTrap(m_generator.List.Index, m_generator.Index))
        {
            if(m_currentTrap != null)
            {
                m_currentTrap.ChargesChanged -= TrapChargesChanges;
            }

            m_currentTrap = trap;
            m_currentTrap.ChargesChanged += TrapChargesChanges;

            Refresh();
        }
        else if (environmentIndex == m_generator.List.Index && roomIndex == m_generator.Index)
        {
            if (m_currentTrap != null)
            {
                m_currentTrap.ChargesChanged -= TrapChargesChanges;
            }

            m_currentTrap = null;

            Refresh();
        }
        else if (m_currentTrap == null)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Re-arms the automatic opening once charges reach the threshold again. For example,
    /// MaxCharges 10 and RechargeShowUIScale 0.3 give a threshold of 3: falling to 2 opens the
    /// panel, and rising to 5 hides it and re-arms.
    /// </summary>
    public void TrapChargesChanges()
    {
        float chargeRevealThreshold = m_currentTrap.MaxCharges * m_currentTrap.Definition.RechargeShowUIScale;

        if (m_currentTrap.Charges >= chargeRevealThreshold && m_autoShowTrapChargeRevive == false)
        {
            m_showTrapChargeRevive = false;
            m_autoShowTrapChargeRevive = true;
            RefreshTraps();
        }
    }

    public void HandleNewDefender()
    {
        Refresh();
    }

    public void Refresh()
    {
        RefreshDefenders();
        RefreshTraps();
    }

    public void RefreshDefenders()
    {
        if (m_currentDefender == null)
        {
            m_spellButton.SetDefender(null);
            m_portraitContainer.SetActive(false);
            m_defenderSelectButtonContainer.gameObject.SetActive(true);
            m_reviveContainer.SetActive(false);
            // The plus prompt shows only when some owned defender is not shown as assigned.
            m_defenderButtonPlusCTA.SetActive(HasAvailableDefender());
        }
        else
        {
            CharacterManager manager = ManagerCollection.Get<CharacterManager>();

            m_spellButton.SetDefender(m_currentDefender);
            m_defenderSelectButtonContainer.gameObject.SetActive(false);

            m_portraitContainer.SetActive(true);
            ACollectableVisualDefinition visuals = manager.FindVisualsFromDefinition(m_currentDefender.Definition);

            if (visuals != null)
            {
                CollectablePopulator.SetPortraitImage(visuals.RoundPortraitSprite, visuals.RoundPortraitSpriteKey, m_portraitImage, m_portraitImageLocalised);
            }
            // The revive offer shows only for a defender at zero health.
            if(m_hasBeenVisitedByRaid == false && !manager.InPvPDefenseSetup)
            {
                m_reviveContainer.SetActive(m_currentDefender.Health == 0);
            }
            else
            {
                m_reviveContainer.Hide();
            }
        }
    }

    public void RefreshTraps()
    {
        if (m_currentTrap == null)
        {
            m_trapChargesContainer.SetActive(false);
        }
        else
        {
            CharacterManager manager = ManagerCollection.Get<CharacterManager>();

            if (m_hasBeenVisitedByRaid == false && !manager.InPvPDefenseSetup)
            {
                bool showUi = false;
                // A full trap never shows the panel. Below full, the panel shows if it is already
                // toggled on, or once automatically when charges reach the threshold. That
                // automatic opening clears the auto flag, so the player's toggle is respected
                // until TrapChargesChanges re-arms it.
                if (m_currentTrap.Charges < m_currentTrap.MaxCharges)
                {
                    float chargeRevealThreshold = m_currentTrap.MaxCharges * m_currentTrap.Definition.RechargeShowUIScale;

                    if (m_showTrapChargeRevive)
                    {
                        showUi = true;
                    }
                    else if (m_currentTrap.Charges <= chargeRevealThreshold && m_autoShowTrapChargeRevive)
                    {
                        showUi = true;
                        m_showTrapChargeRevive = true;
                        m_autoShowTrapChargeRevive = false;
                    }
                }

                m_trapChargesContainer.SetActive(showUi);
            }
            else
            {
                m_trapChargesContainer.Hide();
            }
        }
    }

    /// <summary>
    /// Returns true at the first owned defender not shown as assigned, and false when there is
    /// none.
    /// </summary>
    public bool HasAvailableDefender()
    {
        bool result = false;
        for (int i = 0; i < ManagerCollection.Get<CharacterManager>().Defenders.Count; i++)
        {
            if (ManagerCollection.Get<CharacterManager>().Defenders[i].IsOwned && !ManagerCollection.Get<CharacterManager>().Defenders[i].ShouldBeShownAsAssigned())
            {
                result = true;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Revives by the current environment index and this room's index, while _SelectDefender uses
    /// the generator's own environment index.
    /// </summary>
    public void _PurchaseRevive()
    {
        ManagerCollection.Get<CharacterManager>().ReviveDefender(EnvironmentManager.CurrentEnvironmentIndex, m_generator.Index, "Room");
    }

    public void _PurchaseTrapRecharge()
    {
        ManagerCollection.Get<TrapManager>().RechargeTrap(m_currentTrap, "Room");
    }

    /// <summary>
    /// The portrait and the empty room's button open the defender picker for this room.
    /// </summary>
    public void _SelectDefender()
    {
        StartCoroutine(DefenderSelection.Show(m_generator.List.Index, m_generator.Index));
    }

    /// <summary>
    /// Flips the shown flag directly; RefreshTraps still hides the panel for a full trap, after a
    /// raid visit or in PvP defense setup.
    /// </summary>
    public void ToggleTrapChargeUI()
    {
        m_showTrapChargeRevive = !m_showTrapChargeRevive;
        Refresh();
    }
}

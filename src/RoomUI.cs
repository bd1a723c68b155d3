/*
 * Keeps one dungeon room's visuals in step with the currency generator at its index. After
 * Initialise wires up the child components and event handlers, each environment change rebinds the
 * room to that environment's generator and pushes it into the purchased, unpurchased and
 * defender-status children. Generator count and level events then switch between the purchased and
 * unpurchased looks, play level-up and rarity effects, and toggle the room's looping sound. PvP
 * and defense-setup transitions override the shown state and clear a flag, and count changes are
 * ignored until the room returns. Taps go first to raiders, then to goblin upgrade elements, which
 * are found by projecting the tap onto the room's plane.
 */
using UnityEngine;

/// <summary>
/// Handles a room displays after all the state of the room has been determined.
/// </summary>
public class RoomUI : AFloor
{
    private RoomUIPurchasedState m_purchasedState;
    private RoomUIUnpurchasedState m_unpurchasedState;
    private EnvironmentDarkenator m_darkenator;
    private Animator m_content3DAnimator;
    private Animator m_pvpRewardAnimator;
    private AudioProducer m_audioController;
    private RaidLocators m_raidLocators;
    private RoomUIDefenderStatus m_defenderStatus;

    private Clicker.Core.CurrencyGenerator m_generator;
    /// <summary>
    /// Stays -1 until Initialise runs. It is the key used to fetch this room's generator from each
    /// environment's group, and the offset for its looping sound key.
    /// </summary>
    private int m_generatorIndex = -1;
    private Transform m_roomParentUI;
    private TapDamageManager m_tapDamageManager;
    private RaidManager m_raidManager;

    [SerializeField] private TutorialVisualTarget m_NUFTarget;
    [SerializeField] private TutorialVisualTarget m_NUFBiggerTarget;
    [SerializeField] private Animator m_animator;

    public int Index { get { return m_generatorIndex; } }

    #region Context
    /// <summary>
    /// Cleared while in PvP or defense setup, and OnCountChanged ignores count events while it is
    /// false. ReturningFromPvP and ExitingDefenseSetup set it again and reapply the generator's
    /// purchase state.
    /// </summary>
    private bool m_inOwnDungeon = true;
    #endregion

    public RoomUIPurchasedState PurchasedState { get { return m_purchasedState; } }

    public AudioProducer SoundController { get { return m_audioController; } }

    public override Transform DamageNumberContainer { get { return transform; } }

    public override RaidLocators RaidLocators { get { return m_raidLocators; } }

    public override Transform RoomUIContainer { get { return m_roomParentUI; } }

    /// <summary>
    /// Must run before any environment change, because OnEnvironmentIndexChanged looks up the
    /// generator by this index. m_generator stays null until that first change, so ReturningFromPvP
    /// and ExitingDefenseSetup cannot run before it.
    /// </summary>
    public void Initialise(int index)
    {
        m_generatorIndex = index;
        m_purchasedState = GetComponentInChildren<RoomUIPurchasedState>();
        m_unpurchasedState = GetComponentInChildren<RoomUIUnpurchasedState>();
        m_darkenator = GetComponentInChildren<EnvironmentDarkenator>();
        m_defenderStatus = GetComponentInChildren<RoomUIDefenderStatus>();
        // A raid hides the revive and recharge offers; they show again once it has ended.
        ManagerCollection.Get<RaidManager>().OnRaidStarted += raid => m_defenderStatus.SetHasBeenVisitedByRaidState(true);
        ManagerCollection.Get<RaidManager>().OnRaidEnded += raid => m_defenderStatus.SetHasBeenVisitedByRaidState(false);
        // The 3D animator and audio producer are optional: a missing component only logs a
        // warning, and ToggleAudio returns early on a null producer.
        m_content3DAnimator = transform.Find("3D").GetComponentInChildren<Animator>();
        if(m_content3DAnimator == null)
        {
            DKCLog.Warning("No Animator within 3D room for room " + index);
        }
        m_audioController = transform.Find("3D").GetComponentInChildren<AudioProducer>();
        if (m_audioController == null)
        {
            DKCLog.Warning("No AudioProducer within 3D room for room " + index);
        }
        m_pvpRewardAnimator = transform.Find("2D/PVPReward").GetComponentInChildren<Animator>();
        m_roomParentUI = transform.Find("2D/RoomUI");
        if(m_roomParentUI == null)
        {
            DKCLog.Error("No UI Parent in room " + index);
        }

        // Tutorial targets get per-room ids; for example, room 3 gets "room_3", "room_bigger_3"
        // and "room_hit_area_3".
        m_NUFTarget.SetTargetId("room_" + index);
        m_NUFBiggerTarget.SetTargetId("room_bigger_" + index);
        HitArea tapArea = transform.Find("2D/RoomHitArea").GetComponent<HitArea>();
        tapArea.gameObject.RequireComponent<TutorialVisualTarget>().SetTargetId("room_hit_area_" + index);

        // The room is only bound to a generator when this event fires. The multi-buy handler keeps
        // both purchase buttons priced for the current amount.
        SingletonInstance<EnvironmentManager>.Instance.OnEnvironmentIndexChanged += OnEnvironmentIndexChanged;
        EnvironmentManager.Context.OnMultiBuyValueChanged += UpdatePrices; 
    }

    public void InitialiseLocators(RaidLocators locators)
    {
        m_raidLocators = locators;
    }

    /// <summary>
    /// Hides all three state layers, so in PvP the room shows neither purchase state nor darkening
    /// until ReturningFromPvP reapplies the generator's state.
    /// </summary>
    public void GoingToPvP()
    {
        m_inOwnDungeon = false;
        m_purchasedState.SetActive(false);
        m_unpurchasedState.SetActive(false);
        m_darkenator.SetActive(false);
    }

    public void ReturningFromPvP()
    {
        m_inOwnDungeon = true;
        ChangePurchasedState(m_generator.IsPurchased);
    }

    /// <summary>
    /// Unlike PvP, defense setup shows the purchased layer even for an unpurchased room, with no
    /// darkening.
    /// </summary>
    public void EnteringDefenseSetup()
    {
        m_inOwnDungeon = false;
        m_purchasedState.SetActive(true);
        m_unpurchasedState.SetActive(false);
        m_darkenator.SetActive(false);
    }

    public void ExitingDefenseSetup()
    {
        m_inOwnDungeon = true;
        ChangePurchasedState(m_generator.IsPurchased);
    }

    /// <summary>
    /// pointsOnly picks between the points-only and key-gained trigger and sound. Triggers are sent
    /// only once the reward animator is initialised, while the sound plays either way.
    /// </summary>
    public void OnKeyGained(bool pointsOnly = false)
    {
        if (pointsOnly)
        {
            if(m_pvpRewardAnimator.isInitialized)
                m_pvpRewardAnimator.SetTrigger("PointsOnly");

            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidPVPPointNoKey, null);
        }
        else {
            if(m_pvpRewardAnimator.isInitialized)
                m_pvpRewardAnimator.SetTrigger("KeyGained");

            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidPVPKey, null);
        }
    }

    public void OnRoomDestroyed()
    {
        if(m_pvpRewardAnimator.isInitialized)
            m_pvpRewardAnimator.SetTrigger("RoomLost");
    }

    /// <summary>
    /// Jumps straight to the default state instead of going through a trigger.
    /// </summary>
    public void ResetAnimation()
    {
        if (m_pvpRewardAnimator.isInitialized)
            m_pvpRewardAnimator.Play("KeyDefault");
    }

    private void UpdatePrices()
    {
        m_purchasedState.RefreshPriceOnPurchaseButton();
        m_unpurchasedState.RefreshPriceOnPurchaseButton();
    }

    /// <summary>
    /// Moves the count and level subscriptions from the old generator to the new one, so only the
    /// current environment's generator drives this room. Without the unsubscribe, events from an
    /// earlier environment's generator would still change it.
    /// </summary>
    private void OnEnvironmentIndexChanged()
    {
        if(m_generator != null)
        {
            m_generator.OnCountChanged -= OnCountChanged;
            m_generator.OnLevelChanged -= OnLevelChanged;
        }

        Clicker.Core.CurrencyGeneratorGroup currentGroup = EnvironmentManager.CurrencyGeneratorList;
        m_generator = currentGroup.GetGenerator(m_generatorIndex);
        if(m_generator == null)
        {
            DKCLog.Error("Room missing generator! " + name + " - " + m_generatorIndex);
        }

        if(m_generator != null)
        {
            m_generator.OnCountChanged += OnCountChanged;
            m_generator.OnLevelChanged += OnLevelChanged;
            m_purchasedState.Initialise(m_generator);
            m_unpurchasedState.Initialise(m_generator);
            ToggleAudio(m_generator.IsPurchased);
            ChangePurchasedState(m_generator.IsPurchased);
            // Passing false applies the rarity as a restore of the current state, not as a
            // level-up event.
            RefreshRoomRarity(m_generator.CurrentLevel.Rarity, false);

            // The defender status follows this room's generator and shows what stands in it now.
            int environmentIndex = m_generator.List.Index;
            DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
            // Unregister comes before Initialise so the status's manager subscriptions are not
            // added twice across environment changes.
            m_defenderStatus.Unregister();
            m_defenderStatus.Initialise(m_generator);
            m_defenderStatus.OnDefenderChanged(setup.GetAssignedDefender(environmentIndex, m_generatorIndex), environmentIndex, m_generatorIndex);
            m_defenderStatus.OnTrapChanged(setup.GetAssignedTrap(environmentIndex, m_generatorIndex), environmentIndex, m_generatorIndex);
        }
    }

    /// <summary>
    /// Handles four cases, only in the own dungeon. For example, 0→0 rechecks IsPurchased; 0→1
    /// switches to purchased and plays the level-up; 5→0 switches to unpurchased; 5→6 only plays
    /// the level-up.
    /// </summary>
    private void OnCountChanged(int oldCount, int newCount)
    {
        if (m_inOwnDungeon)
        {
            if (oldCount == 0 && newCount == 0)
            {
                ChangePurchasedState(m_generator.IsPurchased);
            }
            else if (oldCount == 0 && newCount > 0)
            {
                ChangePurchasedState(true);
                m_purchasedState.OnRoomLeveledUp(oldCount, newCount);
            }
            else if (oldCount > 0 && newCount == 0)
            {
                ChangePurchasedState(false);
            }
            else
            {
                m_purchasedState.OnRoomLeveledUp(oldCount, newCount);
            }
        }
    }

    private void ChangePurchasedState(bool isPurchased)
    {
        m_purchasedState.SetActive(isPurchased);
        m_unpurchasedState.SetActive(!isPurchased);
        m_darkenator.SetActive(!isPurchased);
        ToggleAudio(isPurchased);
    }

    /// <summary>
    /// Returns early when the producer already matches, so the looping room sound is not restarted
    /// on each state refresh. The sound key is offset from MGRoom1 by the room index; for example,
    /// index 2 plays the key two entries after MGRoom1.
    /// </summary>
    private void ToggleAudio(bool active)
    {
        if (SoundController == null)
        {
            return;
        }

        if (active == SoundController.SoundsEnabled)
        {
            return;
        }

        SoundController.SoundsEnabled = active;
        if (active)
        {
            SoundController.PlaySound((SFXAudioKey)((int)SFXAudioKey.MGRoom1 + m_generatorIndex), true, true);
        }
        else
        {
            SoundController.StopAllSounds();
        }
    }

    /// <summary>
    /// A null old level counts as a level change. For the shake, a null old level is treated as
    /// Bronze, so a first level at Bronze doesn't shake but one at a higher rarity does.
    /// </summary>
    private void OnLevelChanged(Clicker.Core.CurrencyGeneratorLevelDefinition oldLevel, Clicker.Core.CurrencyGeneratorLevelDefinition newLevel)
    {
        if (oldLevel == null || oldLevel.Level != newLevel.Level)
        {
            m_purchasedState.OnRoomRarityLeveledUp(oldLevel, newLevel);
            RefreshRoomRarity(newLevel.Rarity, true);
        }

        Clicker.Core.CurrencyGeneratorRarity wasRarity = oldLevel != null ? oldLevel.Rarity : Clicker.Core.CurrencyGeneratorRarity.Bronze;
        if (wasRarity != newLevel.Rarity && m_pvpRewardAnimator.isInitialized)
        {
            m_animator.SetTrigger("RoomShake");
        }
    }

    /// <summary>
    /// The element list is filled on first use, inactive children included, and reused afterward.
    /// If the room has no elements, the search repeats on each call.
    /// </summary>
    private void RefreshRoomRarity(Clicker.Core.CurrencyGeneratorRarity rarity, bool fromEvent)
    {
        if(m_roomUpgradeComponents.Count == 0)
        {
            GetComponentsInChildren(true, m_roomUpgradeComponents);
        }

        for(int cmp = 0; cmp < m_roomUpgradeComponents.Count; ++cmp)
        {
            m_roomUpgradeComponents[cmp].SetCurrentRarity(rarity, fromEvent);
        }
    }

    /// <summary>
    /// Shared by RefreshRoomRarity and TapRoomGoblins; goblin taps are ignored while the list is
    /// empty.
    /// </summary>
    private System.Collections.Generic.List<RoomUpgradeElement> m_roomUpgradeComponents = new System.Collections.Generic.List<RoomUpgradeElement>();

    /// <summary>
    /// Called when the room has been tapped.
    /// </summary>
    public override bool TapRoom(Vector3 tappedScreenPosition)
    {
        // The base call runs first. Raiders then take priority over goblins, and true means the
        // tap was consumed.
        base.TapRoom(tappedScreenPosition);

        if (TapRaiders(tappedScreenPosition))
        {
            return true;
        }
        
        if(TapRoomGoblins(tappedScreenPosition))
        {
            return true;
        }

        return false;
    }

    bool TapRoomGoblins(Vector3 screenPosition)
    {
        if(m_roomUpgradeComponents.Count == 0)
        {
            return false;
        }

        // Goblin taps need the own dungeon and a purchased room, with a count above zero.
        if(!EnvironmentManager.IsInOwnDungeon)
        {
            return false;
        }

        if(m_generator.Count == 0)
        {
            return false;
        }

        if(m_raidManager == null)
        {
            m_raidManager = ManagerCollection.Get<RaidManager>();
        }

        Raid raid = m_raidManager.GetCurrentRaid();
        // Blocked while an active raid in this environment has reached this room or gone past it.
        // For example, RoomIndexReached 3 blocks rooms 0 to 3 but not room 4.
        if( RaidManager.IsActive(raid) &&
            raid.Environment.Index == EnvironmentManager.CurrentEnvironmentIndex &&
            raid.RoomIndexReached >= m_generatorIndex)
        {
            return false;
        }

        // This is the fallback if the ray misses the plane: the room's own position.
        Vector3 worldPosition = transform.position;

        // Project the screen position onto the 3D plane.
        Camera envCamera = SingletonInstance<Cameras>.Instance.EnvironmentCamera;
        screenPosition = new Vector3(screenPosition.x, screenPosition.y, envCamera.nearClipPlane);
        Ray projectedPosition = envCamera.ScreenPointToRay(screenPosition);

        // The hit position for each room will lie along a plane parallel to room's
        // forward axis.
        Plane roomPlane = new Plane(-m_roomUpgradeComponents[0].transform.parent.forward, m_roomUpgradeComponents[0].transform.parent.position);
        float distance;
        if(roomPlane.Raycast(projectedPosition, out distance))
        {
            worldPosition = projectedPosition.GetPoint(distance);
        }

        for(int cmp = 0; cmp < m_roomUpgradeComponents.Count; ++cmp)
        {
            RoomUpgradeElement roomUpgrade = m_roomUpgradeComponents[cmp];
            if(!roomUpgrade.gameObject.activeInHierarchy)
            {
                continue;
            }
            
            if(roomUpgrade.TapBounds == null)
            {
                continue;
            }

            Bounds upgradeBounds = roomUpgrade.TapBounds.GetBounds();
            // Setting z to the bounds' minimum makes Contains, in effect, test only x and y.
            worldPosition.z = upgradeBounds.min.z;
            if(upgradeBounds.Contains(worldPosition))
            {
                AudioSource source = ManagerCollection.Get<SoundManager>().PlayPokeSound(roomUpgrade.GoblinTapSound);
                // A tap counts as handled only if the poke sound produced a source.
                return source != null;
            }
        }

        return false;
    }

	public override bool TapRaiders(Vector3 tappedScreenPosition) {
		// The manager is fetched once and cached.
		if (m_tapDamageManager == null) {
			m_tapDamageManager = ManagerCollection.Get<TapDamageManager>();
		}
		return m_tapDamageManager.TryTap(tappedScreenPosition, RaidLocators, Index);
	}

}

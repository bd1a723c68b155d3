/*
 * Turns a screen tap into hits on raid characters. TryTap projects the tap onto a plane through
 * the attacker locator, then tries to damage the nearest enemy, poke a defender and poke a trap.
 * Any success resets the shared timer m_timeElapsed, and that timer also sets the minimum gap for
 * damage and for pokes. Initialise must run first: it builds a pool of four damage animators and
 * gets the raid manager. CalculateTapDamage combines a base value with global, room and character
 * multipliers.
 */
using Clicker.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class TapDamageManager : MonoBehaviour, IInitialised
{
    private const int MAX_TAP_DAMAGE_VISUALS = 4;
    /// <summary>
    /// Minimum seconds between successful taps. The damage and spell intervals are further
    /// thresholds on the same timer.
    /// </summary>
    private const float MIN_TAP_INTERVAL = 0.034f;

    [SerializeField]
    private TapDamageAnimator m_tapDamageVisuals;
    [SerializeField]
    [FormerlySerializedAs("m_tapInterval")]
    private float m_tapDamageInterval = 0.1f;
    [SerializeField]
    private float m_tapSpellInterval = 0.1f;

    private RaidManager m_raidManager;
    private List<TapDamageAnimator> m_tapDamageAnimators = new List<TapDamageAnimator>(MAX_TAP_DAMAGE_VISUALS);

    private int m_currentTapDamageAnimation;

    /// <summary>
    /// Seconds since the last successful tap. Update increases it, and TryTap resets it to zero.
    /// </summary>
    private float m_timeElapsed;

    public void Initialise()
    {
        for (int i = 0; i < MAX_TAP_DAMAGE_VISUALS; ++i)
        {
            TapDamageAnimator instance = Instantiate(m_tapDamageVisuals);
            instance.transform.SetParent(transform, false);
            m_tapDamageAnimators.Add(instance);
        }

        m_raidManager = ManagerCollection.Get<RaidManager>();
    }

    public void Shutdown()
    {

    }

    private void Update()
    {
        m_timeElapsed += Time.deltaTime;
    }


    private void SpawnTapDamageVisual(Transform room, Transform target, Vector3 spawnPosition)
    {
        TapDamageAnimator visible = null;

        int index = 0;

        // The first animator that is not visible is picked. If all are visible, index stays 0 and
        // the animator in the first slot is reused.
        for (int i = 0; i < m_tapDamageAnimators.Count; ++i)
        {
            if (!m_tapDamageAnimators[i].Visible)
            {
                index = i;

                break;

            }
        }

        visible = m_tapDamageAnimators[index];

        // The picked animator is swapped into the last slot. For example, if all four of [A,B,C,D]
        // are busy, A is picked and the order becomes [D,B,C,A].
        m_tapDamageAnimators[index] = m_tapDamageAnimators[m_tapDamageAnimators.Count - 1];
        m_tapDamageAnimators[m_tapDamageAnimators.Count - 1] = visible;

        visible.transform.SetParent(room, false);
        visible.transform.position = spawnPosition;

        // The value returned by PlayNext is kept and passed into the next spawn.
        m_currentTapDamageAnimation = visible.PlayNext(m_currentTapDamageAnimation);
    }


    public bool TryTap(Vector3 screenPosition, RaidLocators locators, int roomIndex)
    {
        if (m_timeElapsed < MIN_TAP_INTERVAL)
        {
            return false;
        }

        Vector3 tappedPosition = transform.position;

        Camera cam = SingletonInstance<Cameras>.Instance.EnvironmentCamera;

        screenPosition = new Vector3(screenPosition.x, screenPosition.y, cam.nearClipPlane);

        // for tapping detection
        Ray ray = cam.ScreenPointToRay(screenPosition);
        // The plane faces against the attacker locator's forward direction and passes through the
        // locator. If the ray is parallel to it or meets it behind the camera, Raycast fails and
        // the manager's own position is used.
        Plane plane = new Plane(-locators.AttackerLocator.transform.forward, locators.AttackerLocator.transform.position);

        // Say me where the ray hits, my dear plane
        float distance;
        if (plane.Raycast(ray, out distance))
        {
            tappedPosition = ray.GetPoint(distance);
        }

        bool successfulTap = false;

        // The enemy tap and both pokes are all tried, so one tap can damage an enemy and poke
        // characters too.
        bool tapResult = TapEnemyMonster(tappedPosition, locators, roomIndex);

        if (tapResult)
        {
            // Ignore next swipe detection.
            SingletonInstance<SwipeController>.Instance.DisableSwipeForSeconds(1.0f);

            successfulTap = true;
        }

        bool pokeDefenderResult = PokeDefender(tappedPosition, locators, roomIndex);
        if (pokeDefenderResult)
        {
            successfulTap = true;
        }

        bool pokeTrapResult = PokeTrap(tappedPosition, locators, roomIndex);
        if (pokeTrapResult)
        {
            successfulTap = true;
        }

        if (successfulTap)
        {
            m_timeElapsed = 0.0f;
        }

        return successfulTap;
    }

    private bool TapEnemyMonster(Vector3 tappedPosition, RaidLocators locators, int roomIndex)
    {
        RaidCharacter closest = null;

        // Damage also needs m_tapDamageInterval (0.1 seconds by default) since the last successful
        // tap.
        if (m_timeElapsed < m_tapDamageInterval)
        {
            return false;
        }

        Vector3 distancedCharacterPosition;
        if (EnvironmentManager.IsInOwnDungeon)
        {
            closest = GetClosestToTap<RaidAttacker>(out distancedCharacterPosition, tappedPosition, locators.AttackerLocator);
        }
        else
        {
            // Only tappable if the tapped room is the current room!
            if (roomIndex > m_raidManager.GetCurrentPvPRaid().RoomIndexReached)
            {
                return false;
            }

            closest = GetClosestToTap<RaidDefender>(out distancedCharacterPosition, tappedPosition, locators.DefenderLocator);
        }

        if (closest != null)
        {
            // The hit visual is placed under this manager at the character's bounds centre, or at
            // its transform position when it has no bounds.
            SpawnTapDamageVisual(transform, closest.transform, distancedCharacterPosition);
            ApplyTapDamage(closest.Character);

            return true;
        }

        return false;
    }

    private bool PokeTrap(Vector3 tappedPosition, RaidLocators locators, int roomIndex)
    {

        if (!EnvironmentManager.IsInOwnDungeon)
        {
            return false;
        }

        Vector3 distancedCharacterPosition;
        bool directHit = true;
        // Traps react only when the tap lands inside their bounds.
        RaidTrap closest = GetClosestToTap<RaidTrap>(out distancedCharacterPosition, tappedPosition, locators.TrapLocator, directHit);

        if (closest!=null)
        {
            return PokeRaidCharacter(closest, directHit);
        }

        return false;

    }

    private bool PokeDefender(Vector3 tappedPosition, RaidLocators locators, int roomIndex)
    {
        if (!EnvironmentManager.IsInOwnDungeon)
        {
            return false;
        }

        Vector3 distancedCharacterPosition;

        bool directHit = true;

        RaidDefender closest = GetClosestToTap<RaidDefender>(out distancedCharacterPosition, tappedPosition, locators.DefenderLocator, directHit);

        // If no defender is hit directly, the nearest one is poked anyway. Only a direct hit plays
        // the poke sound.
        if (closest == null)
        {
            directHit = false;
            closest = GetClosestToTap<RaidDefender>(out distancedCharacterPosition, tappedPosition, locators.DefenderLocator, directHit);
        }

        if (closest != null)
        {
            return PokeRaidCharacter(closest, directHit);
        }

        return false;
    }


    /// <summary>
    /// Checks the active children of the container that have T, are in the current environment and
    /// can be targeted. Each is measured from its bounds centre, or from its transform when it has
    /// no bounds, and the nearest wins. With mustBeTapped, a candidate counts only if the tap is
    /// inside its bounds.
    /// </summary>
    private T GetClosestToTap<T>(out Vector3 targetPosition, Vector3 tappedPosition, Transform container, bool mustBeTapped = false) where T : RaidCharacter
    {
        T closest = null;
        targetPosition = Vector3.zero;

        if (container == null)
        {
            return null;
        }

        float minDistance = float.PositiveInfinity;

        // find the closest character
        for (int i = 0; i < container.transform.childCount; ++i)
        {
            var child = container.GetChild(i);

            if (!child.gameObject.activeInHierarchy)
            {
                continue;
            }

            T rc = child.GetComponent<T>();

            if (rc == null)
            {
                continue;
            }

            int environmentIndex = rc.Character.EnvironmentIndex;

            if (environmentIndex != EnvironmentManager.CurrentEnvironmentIndex)
            {
                continue;
            }

            if (!rc.Character.IsTargetable())
            {
                continue;
            }

            Vector3 distancedPosition;

            CharacterBounds bounds = child.GetComponentInChildren<CharacterBounds>();

            if (bounds != null)
            {

                Bounds characterBounds = bounds.GetBounds();

                Vector3 pointToCheck = tappedPosition;

                // The tap's z is moved to the bounds centre, so the containment test uses only x
                // and y.
                pointToCheck.z = characterBounds.center.z;

                if (mustBeTapped && !characterBounds.Contains(pointToCheck))
                {
                    continue;
                }
                distancedPosition = characterBounds.center;


            }
            else
            {
                distancedPosition = child.position;
            }

            float distance = Vector3.Distance(distancedPosition, tappedPosition);

            if (distance < minDistance)
            {

                closest = rc;
                targetPosition = distancedPosition;
                minDistance = distance;
            }

        }

        return closest;
    }

    private bool PokeRaidCharacter(RaidCharacter target, bool directHit)
    {
        if (target == null)
        {
            return false;
        }

        bool effect = false;

        // The spell interval must be strictly exceeded. A direct hit inside that interval still
        // plays the poke sound but returns false.
        if (m_timeElapsed > m_tapSpellInterval)
        {
            target.Character.OnTap();

            effect = true;
        }

        if (directHit)
        {
            target.SoundController.PlayPokeSound();
        }

        return effect;
    }

    /// <summary>
    /// Example in your own dungeon: base 10, global 1.5, room 2 and defender 1.2 give 10 × 1.5 × 2
    /// × 1.2 = 36. In PvP, each raider adds its multiplier minus 1 to a start of 1.0, so 1.2 and
    /// 1.3 give 1.5, and base 10 gives 15. The result is floored, so 14.9 becomes 14.
    /// </summary>
    public int CalculateTapDamage(int environment, int room)
    {
        float tapDamageFloat = 0.0f;

        if (EnvironmentManager.IsInOwnDungeon)
        {
            // A fixed level ID is used when the room has no generator.
            string levelID = "LVL000";
            CurrencyGenerator generator = ManagerCollection.Get<CurrencyGeneratorManager>().GetGenerator(environment, room);

            if (generator != null)
            {
                levelID = generator.CurrentLevel.ID;
            }

            TapDamageDefinition def = ManagerCollection.Get<DatabaseManager>().TapDamageDatabase.GetDefinitionByStringId(levelID);
            tapDamageFloat = def.BaseTapDamage;
        }
        else
        {
            tapDamageFloat = ManagerCollection.Get<DatabaseManager>().PVPRaidValues.BaseTapDamage;
        }

        float globalMultiplier = ManagerCollection.Get<CharacterEffectManager>().GlobalTapDamageMultiplier(EnvironmentManager.IsInOwnDungeon);
        tapDamageFloat *= globalMultiplier;

        if (EnvironmentManager.IsInOwnDungeon)
        {
            float roomMultiplier = ManagerCollection.Get<CharacterEffectManager>().RoomTapDamageMultiplier(environment, room);
            tapDamageFloat *= roomMultiplier;
        }

        float characterMultiplier = 1.0f;
        if (EnvironmentManager.IsInOwnDungeon)
        {
            Defender defender = ManagerCollection.Get<CharacterManager>().GetDefender(environment, room);
            if (defender != null)
            {
                characterMultiplier = defender.CalculateTapDamageMultiplier();
                tapDamageFloat *= characterMultiplier;
            }
        }
        else
        {
            PredicateEnumerator<Raider, int> raiders = ManagerCollection.Get<RaidManager>().RaidersInRoom(environment, room);
            while (raiders.MoveNext())
            {
                Raider r = raiders.Current;
                characterMultiplier += (r.CalculateTapDamageMultiplier() - 1.0f);

            }
            tapDamageFloat *= characterMultiplier;
        }

        int tapDamage = Mathf.FloorToInt(tapDamageFloat);
        return tapDamage;
    }

    /// <summary>
    /// Calls OnTapDamage on the active and passive spells of the room's defender in your own
    /// dungeon, or of every raider in the room otherwise.
    /// </summary>
    public static void TriggerOnTapDamageForCharactersInRoom(int environment, int room)
    {
        if (EnvironmentManager.IsInOwnDungeon)
        {
            Defender defender = ManagerCollection.Get<CharacterManager>().GetDefender(environment, room);
            if (defender != null)
            {
                defender.ActiveSpell.OnTapDamage();
                defender.PassiveSpell.OnTapDamage();
            }
        }
        else
        {
            PredicateEnumerator<Raider, int> raiders = ManagerCollection.Get<RaidManager>().RaidersInRoom(environment, room);
            while (raiders.MoveNext())
            {
                Raider r = raiders.Current;
                r.ActiveSpell.OnTapDamage();
                r.PassiveSpell.OnTapDamage();
            }
        }
    }

    private void ApplyTapDamage(ISpellTarget target)
    {
        if (target == null)
        {
            return;
        }

        // Taps deal no damage in the OwnPvPDefense setup, and no triggers, tracking or sound
        // follow.
        if (ManagerCollection.Get<DefenseSetupManager>().SetupType == DefenseSetupType.OwnPvPDefense)
        {
            return;
        }

        int toDamage = CalculateTapDamage(target.EnvironmentIndex, target.RoomIndex);

        // The damage type is TapBuffed whenever a global tap multiplier is in effect, and Tap
        // otherwise.
        if (ManagerCollection.Get<CharacterEffectManager>().HasGlobalTapDamageMultiplier(EnvironmentManager.IsInOwnDungeon))
        {
            target.Damage(new DamageInfo(toDamage, DamageType.TapBuffed));
        }
        else
        {
            target.Damage(new DamageInfo(toDamage, DamageType.Tap));
        }

        // The room's characters are notified after the damage is applied. Mission tracking counts
        // only Raider targets, and the hit sound plays for every damaging tap.
        TriggerOnTapDamageForCharactersInRoom(target.EnvironmentIndex, target.RoomIndex);

        if (target is Raider)
        {
            ManagerCollection.Get<MissionManager>().Tracker.OnTapRaider();
        }

        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.AttackHit_Tap);
    }
}

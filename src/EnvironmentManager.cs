using System;
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The dungeon view: which location is shown, its floors, and whether it is the player's own
/// dungeon or an opponent's.
/// </summary>
public class EnvironmentManager : SingletonInstance<EnvironmentManager>, IInitialised
{
    /// <summary>
    /// The floors of the shown location, the entrance floor (room -1) first, then one per room.
    /// </summary>
    [SerializeField] private List<AFloor> m_floors = new List<AFloor>();

    /// <summary>
    /// Scrolls the floors up and down; absent where no dungeon view is shown.
    /// </summary>
    [SerializeField] private ScrollRect m_scrollRect;

    /// <summary>
    /// The points couriers come in from, patrol between and leave by in the shown location.
    /// </summary>
    [SerializeField] private EnvironmentPresent m_environmentPresent;

    /// <summary>
    /// The raid side of the view: the floors' measures and the spell visuals shown.
    /// </summary>
    [SerializeField] private EnvironmentRaidManager m_environmentRaidManager;

    private readonly EnvironmentContext m_context = new EnvironmentContext();
    private int m_currentEnvironmentIndex;
    private int m_localEnvironmentIndex;
    private bool m_isInitialised;
    private bool m_isInOwnDungeon = true;

    public event System.Action OnEnvironmentIndexChanged;

    public ScrollRect ScrollRect { get { return m_scrollRect; } }

    public static int CurrentEnvironmentIndex { get { return Instance.m_currentEnvironmentIndex; } }
    public static bool IsInitialised { get { return Instance.m_isInitialised; } }
    public static bool IsInOwnDungeon { get { return Instance.m_isInOwnDungeon; } }
    public static EnvironmentContext Context { get { return Instance.m_context; } }
    public static EnvironmentPresent EnvironmentPresent { get { return Instance.m_environmentPresent; } }
    public static EnvironmentRaidManager EnvironmentRaidManager { get { return Instance.m_environmentRaidManager; } }

    /// <summary>
    /// The defence location is no longer chosen: -1 lets an attacker meet the strongest one.
    /// </summary>
    public static int PvPDefenseLocationIndex { get { return -1; } }

    /// <summary>
    /// The rooms of the shown location.
    /// </summary>
    public static CurrencyGeneratorGroup CurrencyGeneratorList
    {
        get { return CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(CurrentEnvironmentIndex); }
    }

    /// <summary>
    /// The floor of roomIndex (-1 for the entrance) in the shown location; null where there is none.
    /// </summary>
    public static IFloor GetFloor(int roomIndex)
    {
        var floors = Instance.m_floors;
        return roomIndex + 1 >= 0 && roomIndex + 1 < floors.Count ? floors[roomIndex + 1] : null;
    }

    /// <summary>
    /// Each floor takes its raid locators, each room's floor its room, and the defenders and traps
    /// their views, before the first location is shown.
    /// </summary>
    public void Initialise()
    {
        for (int i = 0; i < m_floors.Count; i++)
        {
            var room = (RoomUI)m_floors[i];
            room.InitialiseLocators(room.GetComponent<RaidLocators>());
            if (i > 0)
            {
                room.Initialise(i - 1);
            }
        }
        m_environmentRaidManager.Initialise();
        m_isInitialised = true;
        ChangeEnvironment(m_currentEnvironmentIndex);
    }

    /// <summary>
    /// Shows the location at index, taken round the locations when outside them.
    /// </summary>
    public void ChangeEnvironment(int index)
    {
        int count = CurrencyGeneratorManager.Instance.MaxGeneratorGroups;
        m_currentEnvironmentIndex = count > 0 ? (index % count + count) % count : 0;
        if (OnEnvironmentIndexChanged != null)
        {
            OnEnvironmentIndexChanged();
        }
    }

    /// <summary>
    /// Lets the player scroll the floors, or stops it.
    /// </summary>
    public void SetScrollEnabled(bool enabled)
    {
        if (m_scrollRect != null)
        {
            m_scrollRect.vertical = enabled;
        }
    }

    /// <summary>
    /// Scrolls the floors to roomIndex, -1 being the entrance at the top.
    /// </summary>
    public void JumpToRoom(int roomIndex)
    {
        int rooms = CurrencyGeneratorManager.Instance.MaxGeneratorsPerGroup;
        if (m_scrollRect != null && rooms > 0)
        {
            m_scrollRect.verticalNormalizedPosition = 1f - Mathf.Clamp01((roomIndex + 1) / (float)rooms);
        }
    }

    /// <summary>
    /// Shows an opponent's dungeon at the location the raid is set up in, or, for an opponent who
    /// set none, the first where they bought a room; false when that is no location.
    /// </summary>
    public bool LoadRemoteDungeon(AppServer.UserState opponent, PvPRaidSetup raidSetup)
    {
        if (raidSetup.EnvironmentIndex < 0)
        {
            raidSetup.EnvironmentIndex = Math.Max(0, Array.FindIndex(opponent.loc, rooms => Array.Exists(rooms, level => level > 0)));
        }
        if (CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(raidSetup.EnvironmentIndex) == null)
        {
            return false;
        }
        if (m_isInOwnDungeon)
        {
            m_localEnvironmentIndex = m_currentEnvironmentIndex;
        }
        m_isInOwnDungeon = false;
        ChangeEnvironment(raidSetup.EnvironmentIndex);
        return true;
    }

    /// <summary>
    /// Back from an opponent's dungeon to the location shown before it.
    /// </summary>
    public void RestoreLocalDungeon()
    {
        if (m_isInOwnDungeon)
        {
            return;
        }
        m_isInOwnDungeon = true;
        ChangeEnvironment(m_localEnvironmentIndex);
    }

    /// <summary>
    /// What a room's purchase button does: buys the multi-buy amount of that room in the shown
    /// location.
    /// </summary>
    public bool PurchaseRoom(int roomIndex)
    {
        var generator = CurrencyGeneratorList.GetGenerator(roomIndex);
        return generator != null && CurrencyGeneratorManager.Instance.PurchaseGenerator(generator, m_context.MultiBuyValue);
    }
}

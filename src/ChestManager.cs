using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the chest table and makes chests from it by id.
/// </summary>
public class ChestManager : MonoBehaviour, IDataLoadable
{
    [SerializeField]
    private ChestVisuals m_visuals = new ChestVisuals();

    /// <summary>
    /// The PvP star chests by leaderboard tier (index 0 for unranked).
    /// </summary>
    [SerializeField]
    private List<string> m_attackChestIds = new List<string>();
    [SerializeField]
    private List<string> m_defenseChestIds = new List<string>();

    private ChestDatabase m_chests;

    public ChestVisuals Visuals
    {
        get { return m_visuals; }
    }

    public void LoadData(IDataLoader loader)
    {
        loader.Load(ChestDatabase.ResourcesDataFile, ref m_chests);
    }

    /// <summary>
    /// Null when the table has no chest of that id.
    /// </summary>
    public ChestDefinition GetChestDefinition(string chestId)
    {
        return m_chests.GetDefinitionByStringId(chestId);
    }

    /// <summary>
    /// A new chest of that id; an id the table lacks is reported and makes none (null).
    /// </summary>
    public Chest MakeChest(string chestId)
    {
        ChestDefinition definition = GetChestDefinition(chestId);
        if (definition == null)
        {
            DKCLog.Error("ChestManager::MakeChest | No chest with id '{0}'", chestId);
            return null;
        }
        return new Chest(definition);
    }

    /// <summary>
    /// The star chest of that type for the tier; a tier past the list takes its last chest. Null
    /// when there are none.
    /// </summary>
    public Chest GetChestForLeaderboardTier(int tier, PvPChestType type)
    {
        List<string> chestIds = type == PvPChestType.Attack ? m_attackChestIds : m_defenseChestIds;
        if (chestIds.Count == 0)
        {
            return null;
        }
        return MakeChest(chestIds[Mathf.Clamp(tier, 0, chestIds.Count - 1)]);
    }
}

using UnityEngine;

/// <summary>
/// Holds the chest table and makes chests from it by id.
/// </summary>
public class ChestManager : MonoBehaviour, IDataLoadable
{
    [SerializeField]
    private ChestVisuals m_visuals = new ChestVisuals();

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
}

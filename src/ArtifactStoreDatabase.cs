using UnityEngine;

public class ArtifactStoreDatabase : SerializableDatabase<ArtifactStoreDefinition>
{
    public const string ResourcesDataFile = "Data/ArtifactStoreDatabase";

    // Fast look up, but optimistic.
    // This has the potential to be a little less ideal, but we will assume in the design of the data that it is ok most of the time, and defer to the slower search if not
    public ArtifactStoreDefinition GetDataForLevel(int level)
    {
        ArtifactStoreDefinition ret = null;
        // Maps level 1 to index 0 and clamps zero or negative levels to index 0, so level 3 is
        // tried first at index 2.
        int proposedIndex = Mathf.Max(0, level - 1);

        // The fast path only hits when rows are stored in value order from 1 with no gaps.
        if (proposedIndex < m_definitions.Count)
        {
            ArtifactStoreDefinition def = m_definitions[proposedIndex];

            // If we find the exact match then return it
            if (def.Value == level)
            {
                ret = def;
            }
        }

        // If the guessed slot holds another value, scan every row and return the first match, or
        // null when none matches.
        if (ret == null)
        {
            for (int i = 0; i < m_definitions.Count; i++)
            {
                if (m_definitions[i].Value == level)
                {
                    return m_definitions[i];
                }
            }
        }

        return ret;
    }
}

[System.Serializable]
public class ArtifactStoreDefinition : DatabaseDefinition
{
    [SerializeField]
    private int m_relicValue;
    [SerializeField]
    private int m_unlockCost;

    /// <summary>
    /// The ID is the relic value as text, so two rows with the same value share an ID.
    /// </summary>
    public override string ID {
        get
        {
            return m_relicValue.ToString();
        }
    }

    public int Value {
        get {
            return m_relicValue;
        }
    }

    public int UnlockCost {
        get {
            return m_unlockCost;
        }
    }
}

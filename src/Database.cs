using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A data table: a list of definitions, each found by its string ID.
/// </summary>
public abstract class Database<T> : ScriptableObject where T : DatabaseDefinition
{
    [SerializeField]
    protected List<T> m_definitions = new List<T>();

    public int Count
    {
        get { return m_definitions.Count; }
    }

    public T this[int index]
    {
        get { return m_definitions[index]; }
    }

    public T GetDefinitionByStringId(string id)
    {
        for (int i = 0; i < m_definitions.Count; i++)
        {
            if (m_definitions[i].ID == id)
            {
                return m_definitions[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The same lookup; with warnIfMissing a missing id is logged.
    /// </summary>
    public T GetDefinitionByStringId(string id, bool warnIfMissing)
    {
        T definition = GetDefinitionByStringId(id);
        if (definition == null && warnIfMissing)
        {
            DKCLog.Warning("No {0} with id '{1}'", typeof(T).Name, id);
        }
        return definition;
    }
}

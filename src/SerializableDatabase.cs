/*
 * Adds Sort to Database, ordering m_definitions by SortBy. The default SortBy logs a warning and
 * treats all entries as equal.
 */
using UnityEngine;

public abstract class SerializableDatabase<T> : Database<T> 
    where T : DatabaseDefinition, new()
{
    protected SerializableDatabase() { }

    public void Sort()
    {
        m_definitions.Sort(SortBy);
    }

    protected virtual int SortBy(T a, T b)
    {
        Debug.LogWarning("You tried to sort a list that doesn't have a sort method implemented.");
        return 0;
    }

}

using System;
using System.Collections.Generic;

/// <summary>
/// The managers App creates, reached by type.
/// </summary>
public static class ManagerCollection
{
    private static readonly List<object> s_managers = new List<object>();

    public static void Register(object manager)
    {
        if (!s_managers.Contains(manager))
        {
            s_managers.Add(manager);
        }
    }

    public static void Clear()
    {
        s_managers.Clear();
    }

    public static IEnumerable<object> All
    {
        get { return s_managers; }
    }

    /// <summary>
    /// The registered manager of type T (or derived from it); default when none is registered.
    /// </summary>
    public static T Get<T>()
    {
        for (int i = 0; i < s_managers.Count; i++)
        {
            if (s_managers[i] is T manager && !(s_managers[i] is UnityEngine.Object o && !o))
            {
                return manager;
            }
        }
        return default(T);
    }
}

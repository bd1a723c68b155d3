using System.Collections.Generic;

/// <summary>
/// Picks, counts, removes, shuffles and writes out list items.
/// </summary>
public static class ListExtensions
{
    /// <summary>
    /// The last item; throws on an empty list.
    /// </summary>
    public static T Last<T>(this List<T> list)
    {
        return list[list.Count - 1];
    }

    public static void RemoveLast<T>(this List<T> list)
    {
        list.RemoveAt(list.Count - 1);
    }

    /// <summary>
    /// Picks by weight among the least played items (WeightUtil).
    /// </summary>
    public static T GetRandom<T>(this List<T> list) where T : IWeighted
    {
        return WeightUtil.GetRandom(list);
    }

    /// <summary>
    /// Any item with the same chance; default for an empty list.
    /// </summary>
    public static T GetRandom<T>(this IList<T> list)
    {
        return list.Count == 0 ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }

    public static int CountIf<T>(this IEnumerable<T> items, System.Predicate<T> match)
    {
        int count = 0;
        foreach (var item in items)
        {
            if (match(item))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// The items written out for a log line: "[a, b, c]".
    /// </summary>
    public static string Stringify<T>(this IEnumerable<T> items)
    {
        return "[" + string.Join(", ", items) + "]";
    }
}

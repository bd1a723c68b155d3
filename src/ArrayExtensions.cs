using System.Collections.Generic;

/// <summary>
/// Shuffles lists and arrays in place with the engine's random numbers.
/// </summary>
public static class ArrayExtensions
{
    public static void Shuffle<T>(IList<T> list)
    {
        Shuffle(list, 0, list.Count);
    }

    /// <summary>
    /// Shuffles only the count entries from start on; the others keep their places.
    /// </summary>
    public static void Shuffle<T>(IList<T> list, int start, int count)
    {
        for (int i = start + count - 1; i > start; i--)
        {
            int j = UnityEngine.Random.Range(start, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }
}

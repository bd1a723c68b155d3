/*
 * Picks a random item by weight from only the least-played items. GetRandom sorts a copy by play
 * count through GetSortedList, sums the weights of the leading least-played run, then walks that
 * run against a random roll.
 */
using System.Collections.Generic;
using UnityEngine;

public static class WeightUtil
{
    /// <summary>
    /// Shared buffer reused by every call, so the sorted list is overwritten by the next call.
    /// </summary>
    private static List<IWeighted> m_cachedList = new List<IWeighted>();
    public static T GetRandom<T>(List<T> weightedItems) where T : IWeighted
    {
        if (weightedItems.Count == 0)
        {
            return default(T);
        }
        if (weightedItems.Count == 1)
        {
            return weightedItems[0];
        }

        List<IWeighted> sortedList = GetSortedList(weightedItems);

        int currentHighestPlayCount = int.MaxValue;
        int totalWeight = 0;
        int i;
        // Stops at the first item played more than the first one; play counts 0,0,2 with weights
        // 3,5,1 give totalWeight 8.
        for (i = 0; i < sortedList.Count; i++)
        {
            var item = sortedList[i];
            if (item.ItemPlayCount() > currentHighestPlayCount)
                break;
            currentHighestPlayCount = Mathf.Min(currentHighestPlayCount, (int)item.ItemPlayCount());
            totalWeight += item.ItemWeight();
        }

        int numThings = sortedList.Count;
        int currentWeight = 0;
        // The integer roll runs from 0 to totalWeight-1; a roll of 4 passes 3 and lands on the
        // second item, at cumulative weight 8.
        int randomNumber = UnityEngine.Random.Range(0, totalWeight);

        for (int index = 0; index < numThings; index++)
        {
            var item = sortedList[index];
            if (item.ItemPlayCount() > currentHighestPlayCount)
                break;
            currentWeight += item.ItemWeight();
            if (randomNumber < currentWeight)
                return (T)sortedList[index];

        }

        return default(T);
    }

    private static List<IWeighted> GetSortedList<T>(List<T> weightedItems) where T: IWeighted
    {
        m_cachedList.Clear();

        // List.Sort is unstable, so the order among equal play counts is not fixed.
        for (int index = weightedItems.Count - 1; index >= 0 ; index--)
        {
            m_cachedList.Add(weightedItems[index]);
        }

        m_cachedList.Sort(SortByPlayCount);

        return m_cachedList;
    }

    private static int SortByPlayCount<T>(T p1, T p2) where T : IWeighted
    {
        return p1.ItemPlayCount().CompareTo(p2.ItemPlayCount());
    }
}

using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// Holds the rarity of each room in one area. The area's trophy is the lowest of these.
/// </summary>
public class TrophyCase
{
    private List<CurrencyGeneratorRarity> m_roomRarities;

    public TrophyCase()
    {
    }

    /// <summary>
    /// Must run before any other call, since m_roomRarities is null until then. Every room starts
    /// at Bronze.
    /// </summary>
    public void Initialise(int roomCount)
    {
        m_roomRarities = new List<CurrencyGeneratorRarity>(roomCount);
        for(int i = 0; i < roomCount; i++)
        {
            m_roomRarities.Add(CurrencyGeneratorRarity.Bronze);
        }
    }

    /// <summary>
    /// Returns the area's new lowest rarity when a trophy is earned, otherwise Count. Example:
    /// rooms [Silver, Bronze] with room 1 rising to Gold take the lowest from Bronze to Silver, so
    /// Silver is returned. If room 0 rose instead, the lowest stays Bronze and Count is returned.
    /// </summary>
    public CurrencyGeneratorRarity UpdateRoomProgress(int room, CurrencyGeneratorRarity rarity)
    {
        // Only an increase in the room's rarity can earn a new trophy
        bool atBoundary = m_roomRarities[room] < rarity;
        // This must be taken before the overwrite below, or the change could not be detected.
        var oldRarity = GetLowestRarity();

        // Update the stored rarity
        m_roomRarities[room] = rarity;
        
        var newRarity = GetLowestRarity();
        // Signal that a new trophy was EARNED because the room's rarity went up
        // AND the lowest rarity changed
        if (atBoundary && oldRarity != newRarity)
        {
            return newRarity;
        }
        else
        {
            return CurrencyGeneratorRarity.Count;
        }
    }

    // New game + reset
    public void RemoveTrophies()
    {
        for(int i = 0; i < m_roomRarities.Count; i++)
        {
            m_roomRarities[i] = CurrencyGeneratorRarity.Bronze;
        }
    }

    public CurrencyGeneratorRarity GetLowestRarity()
    {
        // With no rooms, or only rooms rated Platinum or higher, the result is Platinum.
        CurrencyGeneratorRarity lowestRarity = CurrencyGeneratorRarity.Platinum;
        for(int i = 0; i < m_roomRarities.Count; i++)
        {
            if(m_roomRarities[i] < lowestRarity)
            {
                lowestRarity = m_roomRarities[i];
            }
        }
        return lowestRarity;
    }

    public void SetRarity(int room, CurrencyGeneratorRarity rarity)
    {
        m_roomRarities[room] = rarity;
    }

}

/*
 * Keeps one TrophyCase per currency generator group, and treats each group's lowest room rarity as
 * that environment's trophy. LoadData loads the rarity database and builds the cases, sized from
 * CurrencyGeneratorManager's group and per-group limits. LoadProfile, OnRoomRarityChanged,
 * OnPrestige and GetEnvironmentMultiplier all index m_trophyCases, so they need LoadData to have
 * run first. Room rarity events feed the cases and raise OnTrophyEarned. A prestige resets every
 * room to Bronze.
 */
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

public class TrophyManager : MonoBehaviour, IInitialised, IDataLoadable, IProfileDelegate
{
    private List<TrophyCase> m_trophyCases;

    private LocationRarityDatabase m_database;
    public event System.Action<CurrencyGeneratorGroup, CurrencyGeneratorRarity, CurrencyGeneratorRarity> OnTrophyEarned;

    public void Initialise()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += OnPrestige;
        // Subscribe to the rarity change event and use it as a boundary for unlocking a new trophy

        ManagerCollection.Get<CurrencyGeneratorManager>().OnRoomRarityChanged += OnRoomRarityChanged;
    }

    public void Shutdown()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass -= OnPrestige;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnRoomRarityChanged -= OnRoomRarityChanged;

    }

    /// <summary>
    /// Indexes the database by the lowest rarity's integer value. The index must be in range, since
    /// nothing here checks it.
    /// </summary>
    public double GetEnvironmentMultiplier(int environmentIndex)
    {
        var rarity = m_trophyCases[environmentIndex].GetLowestRarity();
        return m_database[(int)rarity].Multiplier;
    }

	/*
	 *	Guards against m_trophyCases being null or the index being out of range
	 */
	public Clicker.Core.CurrencyGeneratorRarity GetCurrentTrophyForEnvironment( int environmentIndex )
	{
		if( m_trophyCases != null && environmentIndex >= 0 && environmentIndex < m_trophyCases.Count )
		{
			CurrencyGeneratorRarity rarity = m_trophyCases[ environmentIndex ].GetLowestRarity();
			
			return rarity;
		}
		
		// Bronze is returned when the cases aren't built yet or the index is out of range.
		return CurrencyGeneratorRarity.Bronze;
	}

    private void OnRoomRarityChanged(CurrencyGenerator generator, CurrencyGeneratorRarity oldRarity, CurrencyGeneratorRarity newRarity)
    {
        var roomIndex = generator.Index;
        var environmentIndex = generator.List.Index;
        // Returns Count unless this room's rarity rose and the environment's minimum changed. For
        // example, with rooms at [Silver, Bronze], the second room reaching Silver moves the
        // minimum from Bronze to Silver, so Silver is returned.
        var trophy = m_trophyCases[environmentIndex].UpdateRoomProgress(roomIndex, newRarity);
        
        // Only when UpdateRoomProgress returns a rarity other than Count does a trophy need to be awarded
        if(trophy != CurrencyGeneratorRarity.Count && OnTrophyEarned != null)
        {
            // Passes the group, the room's new rarity and the environment's new trophy rarity.
            OnTrophyEarned(generator.List, newRarity, trophy);
        }
    }

    private void OnPrestige()
    {
        for(int i = 0; i < m_trophyCases.Count; ++i)
        {
            // Resets rarities directly, so no OnTrophyEarned event is raised.
            m_trophyCases[i].RemoveTrophies();
        }
    }


    public void LoadData(IDataLoader loader)
    {
        loader.Load("Data/LocationRarityDatabase", ref m_database);

        var generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
        m_trophyCases = new List<TrophyCase>(generatorManager.MaxGeneratorGroups);
        for(int i = 0; i < generatorManager.MaxGeneratorGroups; i++)
        {
            m_trophyCases.Add(new TrophyCase());
            m_trophyCases[i].Initialise(generatorManager.MaxGeneratorsPerGroup);
        }
    }

    public string Id
    {
        get { return GetType().Name; }
    }

    public void SaveProfile()
    {

    }

    public void LoadProfile()
    {
        var generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
        for(int i = 0; i < generatorManager.MaxGeneratorGroups; ++i)
        {
            var group = ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(i);
            for(int j = 0; j < generatorManager.MaxGeneratorsPerGroup; ++j)
            {
                var generator = group.GetGenerator(j);
                // SetRarity bypasses UpdateRoomProgress, so restoring a profile awards no
                // trophies.
                m_trophyCases[i].SetRarity(j, generator.CurrentLevel.Rarity);
            }
        }
    }

    public void PostLoadProfile()
    {
        
    }
}

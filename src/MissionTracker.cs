/*
 * Converts gameplay events into mission progress. Initialise stores the mission manager and
 * subscribes three generator-manager events and the raid-key wallet's OnCurrencyAdded. Shutdown
 * removes exactly those handlers; the other public On methods are called directly by other code.
 * Most handlers end in UpgradeMissionsOfType, which advances every mission returned for a type, or
 * UpgradeMissionsOfTypeWithParameter, which advances only missions whose MissionTypeParameter
 * equals a given string; the two kill handlers filter their missions themselves. Initialise must
 * run before any handler, because each one reads m_manager.
 */
using Clicker.Core;
using UnityEngine;

public class MissionTracker : MonoBehaviour
{
    /// <summary>
    /// Source of the missions and the target of every progress update; it stays null until
    /// Initialise runs.
    /// </summary>
    MissionManager m_manager;

    public void Initialise(MissionManager manager)
    {
        m_manager = manager;

        // Group purchases feed location missions, rarity changes feed rarity missions, and single
        // generator purchases feed room-upgrade missions.
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorGroupPurchased += OnLocationUnlocked;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnRoomRarityChanged += OnRoomRarityChanged;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased += OnRoomCountChanged;

        SingletonInstance<Profile>.Instance.GetWallet(Currency.RaidKeyCurrency).OnCurrencyAdded += RaidKeyCurrencyChanged;
    }

    public void Shutdown()
    {
        // Removes the same four handlers, so the tracker stops counting once it is shut down.
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorGroupPurchased -= OnLocationUnlocked;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnRoomRarityChanged -= OnRoomRarityChanged;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased -= OnRoomCountChanged;

        SingletonInstance<Profile>.Instance.GetWallet(Currency.RaidKeyCurrency).OnCurrencyAdded -= RaidKeyCurrencyChanged;
    }

    void RaidKeyCurrencyChanged(double amount)
    {
        // The added amount is the progress, so earning 5 keys advances each raid-key mission by 5.
        UpgradeMissionsOfType(amount, (uint)MissionDefinition.Type.TotalRaidKeysEarned);
    }

    public void CompetedInLeaderBoard()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.CompletedLeaderboardMatches);
    }

    void OnLocationUnlocked(int locationUnlocked)
    {
        double amount = 1;

        // The location index becomes the match string: buying group 3 advances by 1 only the
        // missions whose parameter is "3".
        UpgradeMissionsOfTypeWithParameter(locationUnlocked.ToString(),amount, (uint)MissionDefinition.Type.ReachLocationLevel);
    }

    public void OnTapRaider()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.RaiderTapped);
    }
    
    public void OnICollectableLevelUp(ICollectable collectable, int upgradeAmount)
    {
        // Progress is keyed by the collectable's current Level as text and grows by upgradeAmount.
        // For example, a trap at level 4 with upgradeAmount 1 adds 1 to trap-upgrade missions
        // whose parameter is "4".
        if (collectable is SpellCard)
        {
            UpgradeMissionsOfTypeWithParameter(collectable.Level.ToString(), upgradeAmount, (uint)MissionDefinition.Type.UpgradeSpellCard);
        }
        else if (collectable is Trap)
        {
            UpgradeMissionsOfTypeWithParameter(collectable.Level.ToString(), upgradeAmount, (uint)MissionDefinition.Type.UpgradeTrap);
        }
        else if (collectable is Defender)
        {
            UpgradeMissionsOfTypeWithParameter(collectable.Level.ToString(), upgradeAmount, (uint)MissionDefinition.Type.UpgradeDefender);
        }
        else
        {
            // Collectables of any other type only log an error and give no progress.
            DKCLog.Error("Unknown ICollectable Type {0}", collectable.GetType());
        }
    }

    public void OnOwnNewICollectable(ICollectable collectable)
    {
        if (collectable is SpellCard)
        {
            UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.UnlockSpellCard);
        }
        else if (collectable is Trap)
        {
            UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.UnlockTrap);
        }
        else if (collectable is Defender)
        {
            UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.UnlockDefender);
        }
        else
        {
            DKCLog.Error("Unknown ICollectable Type {0}", collectable.GetType());
        }

    }

    public void OnArtifactUpgraded()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.UpgradeAnyArtifact);
    }

    public void OnArtifactPurchased()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.PurchaseAnyArtifact);
    }

    public void OnRoomCountChanged(CurrencyGenerator generator, int changeChangeAmount)
    {
        // Both arguments are ignored, so each purchase event counts as one room upgrade.
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.UpgradeAnyRoom);
    }

    public void OnPrestiged()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.PrestigeAnyMonster);
    }

    public void OnChestOpened()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.OpenAnyChest);
    }

    public void OnRoomRarityChanged(CurrencyGenerator generator, CurrencyGeneratorRarity oldRarity, CurrencyGeneratorRarity newRarity)
    {
        // Counts purchased generators whose rarity is at least newRarity. It then raises the
        // ReachRarityForAnyRoom missions for newRarity only by the growth over the lifetime
        // maximum.
        for (CurrencyGeneratorRarity rarity = oldRarity; rarity <= newRarity; rarity += 1)
        {
            int count = 0;
            CurrencyGeneratorManager manager = SingletonInstance<CurrencyGeneratorManager>.Instance;
            for (int i = 0; i < manager.MaxGeneratorGroups; i++)
            {
                for (int j = 0; j < manager.MaxGeneratorsPerGroup; j++)
                {
                    CurrencyGenerator gen = manager.GetGenerator(i, j);
                    if (!gen.IsPurchased)
                    {
                        // The break leaves only the inner loop. Generators after the first
                        // unpurchased one in a group are not counted, and the scan moves on to the
                        // next group.
                        break;
                    }
                    else
                    {
                        if (gen.CurrentLevel.Rarity >= newRarity)
                        {
                            count++;
                        }
                    }
                }
            }

            LifetimeStats lifetimeStats = SingletonInstance<LifetimeStats>.Instance;
            System.Collections.Generic.Dictionary<CurrencyGeneratorRarity, uint> maxRoomUpgrades = lifetimeStats.MaxRoomUpgrades;
            // The dictionary indexer throws if newRarity has no entry, so MaxRoomUpgrades needs a
            // key for every rarity that can be reached.
            uint maxUpgradesForRarity = maxRoomUpgrades[newRarity];
            // Progress is the increase over the recorded maximum: a stored 2 and a count of 5 adds
            // 3 and stores 5. A count at or below the stored value adds nothing, so the same rooms
            // are not counted twice.
            if (maxUpgradesForRarity < count)
            {
                maxRoomUpgrades[newRarity] = (uint)count;
                UpgradeMissionsOfTypeWithParameter(newRarity.ToString(), (count - maxUpgradesForRarity), (uint)MissionDefinition.Type.ReachRarityForAnyRoom);
            }
        }
    }

    public void SuperChargerMaxGained()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.MaxSuperCharger);
    }

    public void OnRaidFinished(Raid raid)
    {
        // Conflict results give no mission progress at all.
        if(raid.WinCondition == Raid.WinState.Conflict)
        {
            return;
        }

        // Base Competition
        bool ignoreLoseContitions = false;

        // A PvP raid always counts as a base competition. Attackers also add their total raider
        // count, and an attacker victory counts as a player victory instead of a completed raid.
        // For a non-PvP raid, IsDefeated counts as a ghostly defense victory instead.
        if (raid.IsPvP())
        {
            UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.CompletedBaseCompetitions);

            if (raid.PlayerIsAttacker)
            {
                UpgradeMissionsOfType(raid.RaidingParty.TotalRaiderCount, (uint)MissionDefinition.Type.SentRaiders);

                if (raid.IsVictorious())
                {
                    UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.VictoryAgainstPlayer);
                    ignoreLoseContitions = true;
                }
            }
        }
        else if (raid.IsDefeated())
        {
            UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.GhostlyDefenseVictory);
            ignoreLoseContitions = true;
        }


        if(ignoreLoseContitions)
        {
            return;
        }

       // Reached by PvP raids without an attacker victory and by non-PvP raids that are not
       // defeated.
       UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.RaidCompleted);
    }

    public void OnRaidDefenderKilled( Character character)
    {
        // Only PvP raids count here. Each mission advances by 1 when its parameter equals the
        // destroyed defender's MonsterType.
        bool isPvp = ManagerCollection.Get<RaidManager>().IsPvP();
        if (!isPvp)
        {
            //should only count player raids for now.
            return;
        }

        System.Collections.Generic.List<Mission> missionsOfType = m_manager.GetMissions((uint)MissionDefinition.Type.PvpRaidDefenderDestroyed);

        for (int i = 0; i < missionsOfType.Count; i++)
        {
            Mission mission = missionsOfType[i];

            if(mission.Definition.MissionTypeParameter == character.Definition.MonsterType)
            {
                m_manager.UpgradeMission(missionsOfType[i], 1.0);
            }
        }
    }

    public void OnRaidAttackerKilled(Character monster)
    {
        // Only non-PvP raids count here, the opposite of OnRaidDefenderKilled.
        bool isPvp = ManagerCollection.Get<RaidManager>().IsPvP();
        if(isPvp)
        {
            return;
        }

        System.Collections.Generic.List<Mission> missionsOfType = m_manager.GetMissions((uint)MissionDefinition.Type.RaidAttackerDestroyed);

        for (int i = 0; i < missionsOfType.Count; i++)
        {
            Mission mission = missionsOfType[i];

            // GetMissions returns the missions for the RaidAttackerDestroyed flags, and each one
            // is then split by its own MissionType. TotalAuditorRaidersDestroyed missions count
            // every kill, DestroyRaiderType missions count only kills of their MonsterType, and
            // any other type in the list gains nothing.
            if (mission.Definition.MissionType == MissionDefinition.Type.TotalAuditorRaidersDestroyed)
            {
                m_manager.UpgradeMission(missionsOfType[i], 1.0);
            }
            else if (mission.Definition.MissionType == MissionDefinition.Type.DestroyRaiderType && mission.Definition.MissionTypeParameter == monster.Definition.MonsterType)
            {
                m_manager.UpgradeMission(missionsOfType[i], 1.0);
            }
        }
    }

    void UpgradeMissionsOfType(double upgradeAmount, uint typeFlags)
    {
        // typeFlags goes straight to GetMissions, and the list it returns decides which missions
        // move.
        System.Collections.Generic.List<Mission> missionsOfType = m_manager.GetMissions(typeFlags);

        for (int i = 0; i < missionsOfType.Count; i++)
        {
            Mission mission = missionsOfType[i];
            m_manager.UpgradeMission(mission, upgradeAmount);
        }
    }

    void UpgradeMissionsOfTypeWithParameter(string parameter, double upgradeAmount, uint typeFlags)
    {
        System.Collections.Generic.List<Mission> missionsOfType = m_manager.GetMissions(typeFlags);

        for (int i = 0; i < missionsOfType.Count; i++)
        {
            Mission mission = missionsOfType[i];
            string paramOfMission = mission.Definition.MissionTypeParameter;
            // String equality here is ordinal and handles null, so a mission with no parameter
            // never matches a non-null key.
            if (parameter == paramOfMission)
            {
                m_manager.UpgradeMission(mission, upgradeAmount);
            }
        }
    }
}

using System.Collections.Generic;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// The player's missions, one per entry of the mission table, in table order. Progress is added
/// here, by its Tracker from the game's events, or by a mission that watches the game itself, and
/// saved with the profile.
/// </summary>
public class MissionManager : MonoBehaviour, IDataLoadable, IProfileDelegate, IInitialised
{
	private const string ProgressKey = "Missions.Progress";
	private const string RewardsKey = "Missions.Rewards";

	private MissionDatabase m_database;
	private readonly List<Mission> m_missions = new List<Mission>();

	private MissionTracker m_tracker;

	public List<Mission> Missions { get { return m_missions; } }

	/// <summary>
	/// Turns the game's events into mission progress.
	/// </summary>
	public MissionTracker Tracker { get { return m_tracker; } }

	void Awake()
	{
		m_tracker = gameObject.AddComponent<MissionTracker>();
	}

	public void Initialise()
	{
		m_tracker.Initialise(this);
	}

	public void LoadData(IDataLoader loader)
	{
		loader.Load(MissionDatabase.ResourcesDataFile, ref m_database);
		m_missions.Clear();
		for (int i = 0; i < m_database.Count; ++i)
		{
			Mission mission = CreateMission(m_database[i]);
			mission.OnChanged += changed => SingletonInstance<Profile>.Instance.QueueSave(this);
			m_missions.Add(mission);
		}
	}

	static Mission CreateMission(MissionDefinition definition)
	{
		if (definition.MissionType == MissionDefinition.Type.UpgradeLocationRarity)
		{
			return new UpgradeLocationRarityMission(definition);
		}
		return new Mission(definition);
	}

	/// <summary>
	/// The missions whose type is one of typeFlags.
	/// </summary>
	public List<Mission> GetMissions(uint typeFlags)
	{
		List<Mission> missions = new List<Mission>();
		for (int i = 0; i < m_missions.Count; ++i)
		{
			if (((uint)m_missions[i].Definition.MissionType & typeFlags) != 0)
			{
				missions.Add(m_missions[i]);
			}
		}
		return missions;
	}

	/// <summary>
	/// Adds amount to the mission's total.
	/// </summary>
	public void UpgradeMission(Mission mission, double amount)
	{
		mission.UpgradeTo(mission.CurrentStageProgress() + amount);
	}

	/// <summary>
	/// Back to no progress and no rewards collected.
	/// </summary>
	public void ResetMission(Mission mission)
	{
		mission.Restore(0.0, 0);
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	public void SaveProfile()
	{
		DictionaryValue progress = KeyValueStorage.GrabDictionary(ProgressKey);
		DictionaryValue rewards = KeyValueStorage.GrabDictionary(RewardsKey);
		progress.BulkClear();
		rewards.BulkClear();
		for (int i = 0; i < m_missions.Count; ++i)
		{
			Mission mission = m_missions[i];
			progress.BulkSet(mission.Definition.ID, mission.CurrentStageProgress());
			rewards.BulkSet(mission.Definition.ID, mission.CollectedRewardCount());
		}
		progress.FinishBulk();
		rewards.FinishBulk();
	}

	public void LoadProfile()
	{
		DictionaryValue progress;
		DictionaryValue rewards;
		bool saved = KeyValueStorage.TryGetKeyValue(ProgressKey, out progress) & KeyValueStorage.TryGetKeyValue(RewardsKey, out rewards);
		for (int i = 0; i < m_missions.Count; ++i)
		{
			string id = m_missions[i].Definition.ID;
			m_missions[i].Restore(saved ? progress.Get(id, 0.0) : 0.0, saved ? rewards.Get(id, 0) : 0);
		}
	}

	public void PostLoadProfile()
	{
	}
}

using System.Collections.Generic;
using Clicker.Core;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// The AI's audits of the player's dungeon. Every RaidValues.SecondsBetweenAudits one comes to the
/// location on screen, when it can. A location's audits are the legs of a series (its rows of the
/// RaidDatabase): beating one, every raider dead, moves the location on to its next leg, and after
/// the last the series starts again with the raiders a level higher. Legs are counted per prestige:
/// a prestige adds those won in it to the earlier ones.
/// </summary>
public class AuditManager : MonoBehaviour, IDataLoadable, IProfileDelegate, IInitialised, IUpdatable
{
	private const string LegsWonKey = "AuditManager_LegsWon";
	private const string EarlierLegsWonKey = "AuditManager_EarlierLegsWon";

	private RaidDatabase m_raids;
	private RaidValues m_raidValues;
	private readonly AuditChests m_chests = new AuditChests();
	private readonly List<int> m_legsWon = new List<int>();
	private readonly List<int> m_earlierLegsWon = new List<int>();
	private double m_secondsToNextAudit;
	private int m_raidLevelOffset;

	public RaidValues RaidValues { get { return m_raidValues; } }
	public AuditChests Chests { get { return m_chests; } }

	public string Id { get { return GetType().Name; } }

	public void LoadData(IDataLoader loader)
	{
		loader.Load(RaidDatabase.ResourcesDataFile, ref m_raids);
		loader.Load(RaidValues.ResourcesDataFile, ref m_raidValues);
	}

	public void Initialise()
	{
		ManagerCollection.Get<RaidManager>().OnAuditEnded += OnAuditEnded;
		ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += OnPrestige;
		m_secondsToNextAudit = m_raidValues.SecondsBetweenAudits;
	}

	/// <summary>
	/// Starts the location's next audit. False while a raid or its rewards are under way or the
	/// player is in another's dungeon, when too few rooms of the first location are bought, when
	/// the location is not bought or when it has no audits.
	/// </summary>
	public bool StartAudit(int environmentIndex)
	{
		RaidManager raidManager = ManagerCollection.Get<RaidManager>();
		if (raidManager.IsInRaid() || raidManager.InRewardSequence || !EnvironmentManager.IsInOwnDungeon || !raidManager.IsEnoughRoomsUnlockedForRaidsAnywhere())
		{
			return false;
		}

		CurrencyGeneratorGroup environment = CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(environmentIndex);
		List<RaidDefinition> legs = m_raids.GetLegsForLocation(environmentIndex);
		if (environment == null || !environment.IsPurchased || legs.Count == 0)
		{
			return false;
		}

		int legsWon = TotalLegsWon(environmentIndex);
		m_raidLevelOffset = legsWon / legs.Count;
		return raidManager.StartAuditAtEnvironment(legs[legsWon % legs.Count], m_raidLevelOffset, environment);
	}

	/// <summary>
	/// The levels the last audit's raiders were raised by.
	/// </summary>
	public int GetRaidLeveloffset()
	{
		return m_raidLevelOffset;
	}

	/// <summary>
	/// The legs of the location won in this prestige; earlierCount those won before it.
	/// </summary>
	public int DetermineAuditLegProgressionForEnvironment(int environmentIndex, out int earlierCount)
	{
		earlierCount = Count(m_earlierLegsWon, environmentIndex);
		return Count(m_legsWon, environmentIndex);
	}

	/// <summary>
	/// The tier of the location's leg at legIndex (0 for the first), the series repeating; 0 for a
	/// location without audits.
	/// </summary>
	public int DetermineAuditTier(int environmentIndex, int legIndex)
	{
		List<RaidDefinition> legs = m_raids.GetLegsForLocation(environmentIndex);
		return legs.Count > 0 ? legs[Mathf.Max(legIndex, 0) % legs.Count].Tier : 0;
	}

	public void UpdateTime(double deltaTime)
	{
		m_secondsToNextAudit -= deltaTime;
		if (m_secondsToNextAudit <= 0.0)
		{
			m_secondsToNextAudit = m_raidValues.SecondsBetweenAudits;
			if (ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.PvERaids).IsAvailable)
			{
				StartAudit(EnvironmentManager.CurrentEnvironmentIndex);
			}
		}
	}

	public void AddTime(double deltaTime)
	{
	}

	private void OnAuditEnded(Audit audit)
	{
		if (audit.IsDefeated())
		{
			int environmentIndex = audit.Environment.Index;
			while (m_legsWon.Count <= environmentIndex)
			{
				m_legsWon.Add(0);
			}
			m_legsWon[environmentIndex]++;
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	private void OnPrestige()
	{
		for (int i = 0; i < m_legsWon.Count; i++)
		{
			while (m_earlierLegsWon.Count <= i)
			{
				m_earlierLegsWon.Add(0);
			}
			m_earlierLegsWon[i] += m_legsWon[i];
		}
		m_legsWon.Clear();
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	private int TotalLegsWon(int environmentIndex)
	{
		return Count(m_earlierLegsWon, environmentIndex) + Count(m_legsWon, environmentIndex);
	}

	private static int Count(List<int> counts, int environmentIndex)
	{
		return environmentIndex >= 0 && environmentIndex < counts.Count ? counts[environmentIndex] : 0;
	}

	public void SaveProfile()
	{
		Save(LegsWonKey, m_legsWon);
		Save(EarlierLegsWonKey, m_earlierLegsWon);
	}

	public void LoadProfile()
	{
		Load(LegsWonKey, m_legsWon);
		Load(EarlierLegsWonKey, m_earlierLegsWon);
	}

	public void PostLoadProfile()
	{
	}

	private static void Save(string key, List<int> counts)
	{
		List<Value> values = new List<Value>(counts.Count);
		for (int i = 0; i < counts.Count; i++)
		{
			values.Add(counts[i]);
		}
		KeyValueStorage.SetList(key, values);
	}

	private static void Load(string key, List<int> counts)
	{
		counts.Clear();
		ListValue values;
		if (KeyValueStorage.TryGetKeyValue(key, out values))
		{
			foreach (Value value in values)
			{
				counts.Add((int)value);
			}
		}
	}
}

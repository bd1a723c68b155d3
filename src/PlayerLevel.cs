/*
 * Tracks the player's total XP, turns it into a level by using a cost table loaded from data, and
 * switches level-reward spells on or off to match that level. LoadData builds the level list
 * sorted by required level and keeps the entries that carry a spell as perks. AddXP,
 * PostLoadProfile and LoadData all re-run ApplyPerks so the active perks follow the current level.
 * Total XP and the viewed markers are stored in one storage dictionary, and each perk stores its
 * own spell state. The viewed setters, SetLevel and AddXP each queue a profile save.
 */
using System;
using System.Collections.Generic;
using Clicker.Core;
using MelriLor.Core.Storage;
using UnityEngine;
using MelriLor.Assets.Scripts.Spells;


public class PlayerLevel : MonoBehaviour, IInitialised, IProfileDelegate, IDataLoadable, IUpdatable
{
	/// <summary>
	/// Key of the storage dictionary; the four keys below name the fields kept inside it.
	/// </summary>
	private static string s_mainKey = "pl";
	private static string s_xpKey = "xp";
	private static string s_viewedKey = "viewed";
	private static string s_viewedXpKey = "xpviewed";
	private static string s_viewedLevelUp = "lvlviewed";

	private int m_totalXpAvailable;

	public Action<PlayerLevel> XpAdded = delegate { };

	private List<PlayerLevelInfo> m_levels;
	private List<PlayerLevelInfo> m_perks;
	private int m_viewedLevel;
	private int m_viewedXp;
	private bool m_viewedLevelUp;

	public PlayerLevel()
	{
		m_levels = new List<PlayerLevelInfo>();
		m_perks = new List<PlayerLevelInfo>();
	}

	public int TotalXP { get { return m_totalXpAvailable; } }

	public List<PlayerLevelInfo> Perks
	{
		get { return m_perks; }
	}

	public int ViewedLevel 
	{ 
		get { return m_viewedLevel; } 
		set 
		{
			m_viewedLevel = value;
			Profile.Instance.QueueSave(this);
		}
	}

	public int ViewedXP
	{
		get { return m_viewedXp; }
		set 
		{ 
			m_viewedXp = value; 
			Profile.Instance.QueueSave(this);
		}
	}
	public bool ViewedLevelUp
	{
		get { return m_viewedLevelUp; }
		set 
		{ 
			m_viewedLevelUp = value; 
			Profile.Instance.QueueSave(this);
		}
	}
	public void Initialise()
	{
	}

	public void Shutdown()
	{

	}

	public void UpdateTime(double deltaTime)
	{
		// Only perks whose spell still has ongoing effects are advanced.
		for(int i = 0; i < m_perks.Count; ++i)
		{
			var p = m_perks[i];
			if(p.Spell != null && p.Spell.HasOngoingEffects())
			{
				p.UpdateTime(deltaTime);
			}
		}
	}
		
	public void AddTime(double deltaTime)
	{
	}

	public int DetermineLevel()
	{
		int unspentXp;
		int requiredXpForNextLevel;
		return DetermineLevel(out unspentXp, out requiredXpForNextLevel);
	}

	public int DetermineLevel(out int unspentXp, out int requiredXpForNextLevel)
	{
		return DetermineLevel(m_totalXpAvailable, out unspentXp, out requiredXpForNextLevel);
	}

	/// <summary>
	/// Spends XP on each entry's NextLevelCost in table order until one can't be paid; paying entry
	/// i gives level i+2. With costs 100, 200, 300, 400 and 250 XP, it pays 100 (level 2, 150
	/// left), fails on 200, and returns 2 with unspent 150 and required 200. At the top level,
	/// required stays 0. An empty table gives level 1.
	/// </summary>
	public int DetermineLevel(int totalXpAvailable, out int unspentXp, out int requiredXpForNextLevel)
	{
		var level = 1;
		requiredXpForNextLevel = 0;
		unspentXp = totalXpAvailable;
		// Last entry can't be spent on
		for (int i = 0; i < m_levels.Count - 1; ++i)
		{
			var cost = m_levels[i].NextLevelCost;
			if (unspentXp >= cost)
			{
				unspentXp -= cost;
				level = i + 2;
			}
			else
			{
				requiredXpForNextLevel = cost;
				break;
			}
		}

		return level;
	}

	public void SetLevel(int level, double percent)
	{
		m_totalXpAvailable = 0;
		// The level is capped at the table size. The XP total is the sum of the costs below the
		// target level, plus a share of the next cost. For example, level 3 at 0.5 with costs 100,
		// 200, 300, 400 gives max 2, sum 300, plus round(300*0.5)=150, for 450. A level of 0 or
		// below gives 0 XP.
		var max = Mathf.Min(level, m_levels.Count) - 1;
		for (int i = 0; i < max; ++i)
		{
            m_totalXpAvailable += m_levels[i].NextLevelCost;
		}

		if (max >= 0 && max < m_levels.Count - 1)
		{
			var percentCost = System.Math.Round(m_levels[max].NextLevelCost * percent);
			m_totalXpAvailable += (int)percentCost;
		}

		// The viewed markers are reset to the new state.
		m_viewedLevelUp = false;
		m_viewedLevel = level;
		m_viewedXp = m_totalXpAvailable;
		XpAdded(this);
		Profile.Instance.QueueSave(this);
	}

	public void AddXP(int amount)
	{
		m_totalXpAvailable += amount;
		// Perks are applied before XpAdded fires, so listeners see the perks for the new level.
		ApplyPerks();
		XpAdded(this);
		Profile.Instance.QueueSave(this);
	}

	public void ResetXP()
	{
	}
		
	public string Id
	{
		get { return GetType().Name; }
	}

	public void SaveProfile()
	{
		var data = KeyValueStorage.GrabDictionary(s_mainKey);
		data.BulkClear();
		data.BulkSet(s_xpKey, m_totalXpAvailable);
		data.BulkSet(s_viewedKey, m_viewedLevel);
		data.BulkSet(s_viewedXpKey, m_viewedXp);
		data.BulkSet(s_viewedLevelUp, m_viewedLevelUp);
		data.FinishBulk();

		// Perks save under their own keys, separately from the main dictionary.
		for (int i = 0; i < m_perks.Count; ++i)
		{
			m_perks[i].SaveProfile();
		}

	}

	public void LoadProfile()
	{
		DictionaryValue data;
		// Absent fields fall back to 0 or false. Perks load their spell state here, but they are
		// only activated later in PostLoadProfile.
		KeyValueStorage.TryGetKeyValue(s_mainKey, out data);
		m_totalXpAvailable = data.SafeGet(s_xpKey, 0);
		m_viewedLevel = data.SafeGet(s_viewedKey, 0);
		m_viewedXp = data.SafeGet(s_viewedXpKey, 0);
		m_viewedLevelUp = data.SafeGet(s_viewedLevelUp, false);
		for (int i = 0; i < m_perks.Count; ++i)
		{
			m_perks[i].LoadProfile();
		}
	}

	public void PostLoadProfile()
	{
		ApplyPerks();
	}

	public void LoadData(IDataLoader loader)
	{
		PlayerLevelDatabase levelData = null;
		loader.Load("Data/PlayerLevelDatabase", ref levelData);
		// The old entries' spell effects are stopped before the list is dropped.
		for (int i = 0; i < m_levels.Count; ++i)
		{
			m_levels[i].Deactivate();
		}
		m_levels.Clear();
		m_perks.Clear();

		for (int i = 0; i < levelData.Count; ++i)
		{
			var def = levelData[i];
			var level = new PlayerLevelInfo(def);
			m_levels.Add(level);
		}
		// Sorted ascending because DetermineLevel reads the costs in list order.
		m_levels.Sort((a, b) => a.RequiredLevel - b.RequiredLevel);

		for (int i = 0; i < m_levels.Count; ++i)
		{
			if (!string.IsNullOrEmpty(m_levels[i].SpellID))
			{
				m_perks.Add(m_levels[i]);
			}
		}
		ApplyPerks();
	}

	private void ApplyPerks()
	{
		// When XP is 0 or below, nothing changes, and perks keep their current state.
		if(m_totalXpAvailable > 0)
		{
			var level = DetermineLevel();
			// Perks at or below the current level are activated on every call, and the rest are
			// stopped.
			for (int i = m_perks.Count - 1; i >= 0; --i)
			{
				var p = m_perks[i];
				if (p.RequiredLevel <= level)
				{
					p.Activate();
				}
				else
				{
					p.Deactivate();
				}
			}
		}
	}
}

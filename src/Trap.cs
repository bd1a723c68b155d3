using System;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// One trap of the player's collection, made from its TrapDefinition. Traps can be found from the
/// start; one is adopted, levelled with duplicates like a monster (by the CharacterLevelDatabase),
/// and placed in a room. Each time it fires it spends a charge; charges come back one by one with
/// time, or all at once for gems.
/// </summary>
public class Trap : ICollectable, IProfileDelegate
{
	private readonly TrapManager m_manager;
	private readonly TrapDefinition m_definition;
	private readonly TrapVisualDefinition m_visuals;
	private readonly string m_profileKey;
	private LockState m_lockState;
	private int m_duplicates;
	private int m_level;
	private int m_charges;
	private bool m_isNew;
	private bool m_hasSeenInCollection;
	private double m_rechargeSeconds;
	private bool m_isRemote;

	public Action ChargesChanged;
	public Action DuplicatesChanged;
	public Action NewStatusChanged;

	public Trap(TrapManager manager, TrapDefinition definition, TrapVisualDefinition visuals)
	{
		m_manager = manager;
		m_definition = definition;
		m_visuals = visuals;
		m_profileKey = string.Format("TRP-{0}", definition.ID);
		m_lockState = LockState.Unlocked;
		m_level = 1;
		m_charges = definition.MaxCharges;
	}

	public TrapDefinition Definition { get { return m_definition; } }
	public TrapVisualDefinition Visuals { get { return m_visuals; } }
	public string Id { get { return m_definition.ID; } }
	public Rarity Rarity { get { return m_definition.Rarity; } }
	public int Level { get { return m_level; } }
	public int MaxLevel { get { return m_definition.MaxLevel; } }
	public int Duplicates { get { return m_duplicates; } }
	public int Charges { get { return m_charges; } }
	public int MaxCharges { get { return m_definition.MaxCharges; } }

	/// <summary>
	/// Relies on the LockState order Locked &lt; Unlocked &lt; Owned.
	/// </summary>
	public bool IsUnlocked { get { return m_lockState > LockState.Locked; } }
	public bool CanBeUnlocked { get { return m_lockState == LockState.Locked; } }
	public bool IsOwned { get { return m_lockState == LockState.Owned; } }
	public bool IsNew { get { return m_isNew; } }
	public bool IsLimitedEdition { get { return false; } }

	/// <summary>
	/// The location of the room the current defence setup gives this trap; -1 when it has none.
	/// </summary>
	public int EnvironmentIndex
	{
		get
		{
			int environmentIndex, roomIndex;
			return FindAssignment(out environmentIndex, out roomIndex) ? environmentIndex : -1;
		}
	}

	public int RoomIndex
	{
		get
		{
			int environmentIndex, roomIndex;
			return FindAssignment(out environmentIndex, out roomIndex) ? roomIndex : -1;
		}
	}

	private bool FindAssignment(out int environmentIndex, out int roomIndex)
	{
		DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		return setup.FindTrapAssignment(Id, out environmentIndex, out roomIndex);
	}

	public bool IsAssigned()
	{
		return EnvironmentIndex >= 0;
	}

	public CharacterLevelDefinition GetLevelData()
	{
		return m_manager.LevelDatabase.GetDataForLevel(m_level);
	}

	public float DeterminePowerLevel()
	{
		CharacterLevelDefinition levelData = GetLevelData();
		return m_definition.BasePowerLevel * (levelData != null ? levelData.PowerLevelMultiplier : 1.0f);
	}

	public void Unlock()
	{
		if (m_lockState == LockState.Locked)
		{
			m_lockState = LockState.Unlocked;
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	/// <summary>
	/// Makes the trap owned and new, fully charged; adopting an owned one again does nothing.
	/// </summary>
	public void Adopt()
	{
		if (m_lockState != LockState.Owned)
		{
			m_isNew = true;
			m_lockState = LockState.Owned;
			m_charges = MaxCharges;
			m_rechargeSeconds = 0;
			if (NewStatusChanged != null)
			{
				NewStatusChanged();
			}
			ManagerCollection.Get<MissionManager>().Tracker.OnOwnNewICollectable(this);
			MelriLor.Core.Singleton<Tracking>.Instance.OnTrapAcquired(this);
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	/// <summary>
	/// Locked traps ignore duplicates; the first one received makes an unowned trap owned.
	/// </summary>
	public void AddDuplicates(int quantity)
	{
		if (m_lockState < LockState.Unlocked)
		{
			return;
		}

		if (m_lockState != LockState.Owned)
		{
			Adopt();
			m_duplicates = quantity - 1;
		}
		else
		{
			m_duplicates += quantity;
		}

		if (DuplicatesChanged != null)
		{
			DuplicatesChanged();
		}
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	/// <summary>
	/// The duplicates the level row asks of this trap's rarity; -1 when the level has no row.
	/// </summary>
	public int DuplicatesRequiredForNextLevel()
	{
		CharacterLevelDefinition levelData = GetLevelData();
		if (levelData == null)
		{
			return -1;
		}

		switch (m_definition.Rarity)
		{
			case Rarity.Common:
				return levelData.NextLevelCommon;
			case Rarity.Rare:
				return levelData.NextLevelRare;
			case Rarity.Epic:
				return levelData.NextLevelEpic;
		}
		return -1;
	}

	public bool IsLevelMaxed()
	{
		return m_level >= MaxLevel;
	}

	public bool CanLevelUp()
	{
		if (!IsOwned || IsLevelMaxed())
		{
			return false;
		}

		int cost = DuplicatesRequiredForNextLevel();
		return cost >= 0 && m_duplicates >= cost;
	}

	/// <summary>
	/// Spends the duplicates of the level row and raises the level.
	/// </summary>
	public void LevelUp()
	{
		if (!CanLevelUp())
		{
			return;
		}

		m_duplicates -= DuplicatesRequiredForNextLevel();
		m_level++;
		if (DuplicatesChanged != null)
		{
			DuplicatesChanged();
		}
		ManagerCollection.Get<MissionManager>().Tracker.OnICollectableLevelUp(this, 1);
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	public void SetLevel(int level)
	{
		m_level = Mathf.Min(level, MaxLevel);
	}

	/// <summary>
	/// The spare duplicates plus the cost of every level already passed.
	/// </summary>
	public int CalculateTotalDuplicatesAcquired()
	{
		int duplicatesAcquired = m_duplicates;
		for (int level = 1; level < m_level; level++)
		{
			CharacterLevelDefinition levelData = m_manager.LevelDatabase.GetDataForLevel(level);
			if (levelData == null)
			{
				continue;
			}

			switch (m_definition.Rarity)
			{
				case Rarity.Common:
					duplicatesAcquired += levelData.NextLevelCommon;
					break;
				case Rarity.Rare:
					duplicatesAcquired += levelData.NextLevelRare;
					break;
				case Rarity.Epic:
					duplicatesAcquired += levelData.NextLevelEpic;
					break;
			}
		}
		return duplicatesAcquired;
	}

	public void ClearNewFlag()
	{
		if (m_isNew)
		{
			m_hasSeenInCollection = true;
			m_isNew = false;
			if (NewStatusChanged != null)
			{
				NewStatusChanged();
			}
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	/// <summary>
	/// Fires the trap: spends one charge. False when it has none left.
	/// </summary>
	public bool UseCharge()
	{
		if (m_charges <= 0)
		{
			return false;
		}

		m_charges--;
		OnChargesChanged();
		return true;
	}

	/// <summary>
	/// Every charge back at once; the recharge timer stops.
	/// </summary>
	public void Recharge()
	{
		m_charges = MaxCharges;
		m_rechargeSeconds = 0;
		OnChargesChanged();
	}

	private void OnChargesChanged()
	{
		if (ChargesChanged != null)
		{
			ChargesChanged();
		}
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	/// <summary>
	/// Whole seconds until every charge is back: the missing charges' time, less the time the next
	/// one has already run.
	/// </summary>
	public int CalculateRemainingSecondsToFullyRecharge()
	{
		double seconds = (MaxCharges - m_charges) * m_definition.SecondsPerCharge - m_rechargeSeconds;
		return Mathf.CeilToInt((float)Math.Max(0.0, seconds));
	}

	public int CalculateMaxSecondsToFullyRecharge()
	{
		return Mathf.CeilToInt(MaxCharges * m_definition.SecondsPerCharge);
	}

	/// <summary>
	/// Gems to recharge now: the recharge price per minute for each minute still to wait, rounded
	/// up.
	/// </summary>
	public int CalculateTotalRechargePrice()
	{
		return CostForSeconds(CalculateRemainingSecondsToFullyRecharge());
	}

	public int CalculateMaxRechargePrice()
	{
		return CostForSeconds(CalculateMaxSecondsToFullyRecharge());
	}

	private int CostForSeconds(int seconds)
	{
		return Mathf.CeilToInt(seconds / 60.0f * m_manager.RechargeCostPerMinute);
	}

	/// <summary>
	/// Time brings charges back, one per SecondsPerCharge, until the trap is full.
	/// </summary>
	public void UpdateTime(double deltaTime)
	{
		if (m_charges >= MaxCharges || m_definition.SecondsPerCharge <= 0)
		{
			return;
		}

		m_rechargeSeconds += deltaTime;
		int regained = 0;
		while (m_rechargeSeconds >= m_definition.SecondsPerCharge && m_charges + regained < MaxCharges)
		{
			m_rechargeSeconds -= m_definition.SecondsPerCharge;
			regained++;
		}

		if (m_charges + regained >= MaxCharges)
		{
			m_rechargeSeconds = 0;
		}
		if (regained > 0)
		{
			m_charges += regained;
			OnChargesChanged();
		}
	}

	/// <summary>
	/// Skipped while the trap holds a remote dungeon's state, until LoadProfile.
	/// </summary>
	public void SaveProfile()
	{
		if (m_isRemote)
		{
			return;
		}
		DictionaryValue value = KeyValueStorage.GrabDictionary(m_profileKey);
		value.BulkClear();
		value.BulkSet("LockState", (int)m_lockState);
		value.BulkSet("Level", m_level);
		value.BulkSet("Duplicates", m_duplicates);
		value.BulkSet("IsNew", m_isNew);
		value.BulkSet("HasSeenInCollection", m_hasSeenInCollection);
		value.BulkSet("Charges", m_charges);
		value.BulkSet("RechargeSeconds", m_rechargeSeconds);
		value.FinishBulk();
	}

	/// <summary>
	/// With no saved entry the trap is unlocked, not owned, at level 1 and fully charged.
	/// </summary>
	public void LoadProfile()
	{
		m_isRemote = false;
		DictionaryValue value;
		if (KeyValueStorage.TryGetKeyValue(m_profileKey, out value))
		{
			m_lockState = (LockState)value.Get<int>("LockState");
			m_level = value.Get<int>("Level", 1);
			m_duplicates = value.Get<int>("Duplicates");
			m_isNew = value.Get<bool>("IsNew");
			m_hasSeenInCollection = value.Get<bool>("HasSeenInCollection");
			m_charges = Mathf.Min(value.Get<int>("Charges", MaxCharges), MaxCharges);
			m_rechargeSeconds = value.Get<double>("RechargeSeconds");
		}
		else
		{
			m_lockState = LockState.Unlocked;
			m_level = 1;
			m_duplicates = 0;
			m_isNew = false;
			m_hasSeenInCollection = false;
			m_charges = MaxCharges;
			m_rechargeSeconds = 0;
		}
	}

	public void PostLoadProfile()
	{
	}

	/// <summary>
	/// Makes this the trap of a remote dungeon: owned, at the given level, fully charged. Nothing
	/// is saved; the trap's own state is loaded again when the remote dungeon goes.
	/// </summary>
	public void SetRemoteState(int level)
	{
		m_isRemote = true;
		m_lockState = LockState.Owned;
		m_level = Mathf.Min(Mathf.Max(level, 1), MaxLevel);
		m_charges = MaxCharges;
		m_rechargeSeconds = 0;
	}

	public override string ToString()
	{
		return string.Format("Trap {0}", m_definition.ID);
	}
}

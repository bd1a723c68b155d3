using System;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// One monster of the player's collection, made from its CharacterDefinition. It is found
/// (unlocked), adopted (owned, at level 1), levelled with duplicates and gold, assigned to a room
/// of a defence setup, and when killed revives after its revive time or at once for gems.
/// </summary>
public partial class Defender : Character, ICollectable, IProfileDelegate
{
	private readonly CharacterManager m_manager;
	private readonly string m_profileKey;
	private LockState m_lockState;
	private int m_duplicates;
	private bool m_isNew;
	private bool m_hasSeenInCollection;
	private double m_reviveSecondsRemaining;
	private bool m_isRemote;
	private int m_ownLevel;
	private int m_ownHealth;

	public Action NewStatusChanged;
	public Action DuplicatesChanged;

	public Defender(CharacterManager manager, CharacterDefinition definition)
		: base(definition, 1)
	{
		m_manager = manager;
		// One profile entry per definition ID.
		m_profileKey = string.Format("DEF-{0}", definition.ID);
	}

	public string Id { get { return m_definition.ID; } }
	public Rarity Rarity { get { return m_definition.Rarity; } }
	public int Duplicates { get { return m_duplicates; } }

	/// <summary>
	/// Relies on the LockState order Locked &lt; Unlocked &lt; Owned.
	/// </summary>
	public bool IsUnlocked { get { return m_lockState > LockState.Locked; } }
	public bool CanBeUnlocked { get { return m_lockState == LockState.Locked; } }
	public bool IsOwned { get { return m_lockState == LockState.Owned; } }
	public bool IsNew { get { return m_isNew; } }
	public bool HasSeenInCollection { get { return m_hasSeenInCollection; } }
	public bool IsLimitedEdition { get { return false; } }

	/// <summary>
	/// The location of the room the current defence setup gives this defender; -1 when it has none.
	/// </summary>
	public override int EnvironmentIndex
	{
		get
		{
			int environmentIndex, roomIndex;
			return FindAssignment(out environmentIndex, out roomIndex) ? environmentIndex : -1;
		}
	}

	public override int RoomIndex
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
		return setup.FindDefenderAssignment(this, out environmentIndex, out roomIndex);
	}

	public int GetActiveEnvironmentIndex()
	{
		return EnvironmentIndex;
	}

	public int GetActiveRoomIndex()
	{
		return RoomIndex;
	}

	public bool IsAssigned()
	{
		return EnvironmentIndex >= 0;
	}

	public bool ShouldBeShownAsAssigned()
	{
		return IsAssigned();
	}

	/// <summary>
	/// A defender waiting to revive can do nothing else, levelling included.
	/// </summary>
	public bool IsBusy()
	{
		return !IsAlive();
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
	/// Makes the defender owned and new, at full health; adopting an owned one again does nothing.
	/// </summary>
	public void Adopt()
	{
		if (m_lockState != LockState.Owned)
		{
			m_isNew = true;
			m_lockState = LockState.Owned;
			m_health = MaxHealth;
			m_reviveSecondsRemaining = 0;
			RaiseNewStatusChanged();
			ManagerCollection.Get<MissionManager>().Tracker.OnOwnNewICollectable(this);
			MelriLor.Core.Singleton<Tracking>.Instance.OnDefenderAdopted(this);
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	/// <summary>
	/// Locked defenders ignore duplicates. The first one received makes an unowned defender owned,
	/// so 3 received on an unowned defender leave 2.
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
	/// The duplicates the level row asks of this defender's rarity; -1 when the level has no row
	/// or the rarity no column.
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

	/// <summary>
	/// Owned, alive, below the maximum level and with the duplicates the level row asks.
	/// </summary>
	public bool CanLevelUp()
	{
		if (!IsOwned || IsBusy() || IsLevelMaxed())
		{
			return false;
		}

		int cost = DuplicatesRequiredForNextLevel();
		return cost >= 0 && m_duplicates >= cost;
	}

	/// <summary>
	/// Spends the duplicates of the level row and raises the level; the gold the row asks
	/// (LevelUpGoldCost) is paid by the caller first. The health grows with the new maximum.
	/// </summary>
	public void LevelUp()
	{
		if (!CanLevelUp())
		{
			return;
		}

		int oldMaxHealth = MaxHealth;
		m_duplicates -= DuplicatesRequiredForNextLevel();
		m_level++;
		m_health += MaxHealth - oldMaxHealth;
		m_activeSpell.RecalculateLevelMultipliers();
		m_passiveSpell.RecalculateLevelMultipliers();

		if (DuplicatesChanged != null)
		{
			DuplicatesChanged();
		}
		if (m_manager.OnDefenderPurchased != null)
		{
			m_manager.OnDefenderPurchased(this, 1);
		}
		ManagerCollection.Get<MissionManager>().Tracker.OnICollectableLevelUp(this, 1);
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	/// <summary>
	/// The spare duplicates plus the cost of every level already passed: level 3 with 2 spare and
	/// costs 5 then 10 gives 17.
	/// </summary>
	public int CalculateTotalDuplicatesAcquired()
	{
		int duplicatesAcquired = m_duplicates;
		CharacterLevelDatabase levels = m_manager.CharacterLevelDatabase;
		for (int level = 1; level < m_level; level++)
		{
			CharacterLevelDefinition levelData = levels.GetDataForLevel(level);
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

	public void MarkSeenInCollection()
	{
		if (!m_isNew || m_hasSeenInCollection)
		{
			return;
		}

		m_hasSeenInCollection = true;
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	public void ClearNewFlag()
	{
		if (m_isNew)
		{
			m_hasSeenInCollection = true;
			m_isNew = false;
			RaiseNewStatusChanged();
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	private void RaiseNewStatusChanged()
	{
		if (NewStatusChanged != null)
		{
			NewStatusChanged();
		}
		if (m_manager.OnNewStatusChanged != null)
		{
			m_manager.OnNewStatusChanged();
		}
	}

	/// <summary>
	/// The full revive time: the definition's seconds scaled by the level row.
	/// </summary>
	public double DetermineReviveSeconds()
	{
		return m_definition.ReviveTime * LevelMultiplier(l => l.ReviveTimeSecondsMultiplier);
	}

	/// <summary>
	/// Whole seconds left until the defender revives by itself; 0 while alive.
	/// </summary>
	public int DetermineTimeToRevive()
	{
		return IsAlive() ? 0 : Mathf.CeilToInt((float)m_reviveSecondsRemaining);
	}

	/// <summary>
	/// Gems to revive now: the revive price per minute for each minute still to wait, rounded up.
	/// </summary>
	public int DetermineCostToReviveNow()
	{
		return CostForSeconds(DetermineTimeToRevive());
	}

	public int DetermineMaxReviveCost()
	{
		return CostForSeconds(DetermineReviveSeconds());
	}

	private int CostForSeconds(double seconds)
	{
		return Mathf.CeilToInt((float)(seconds / 60.0 * m_manager.ReviveCostPerMinute));
	}

	/// <summary>
	/// Back to full health; the revive timer stops and the views of its status refresh.
	/// </summary>
	public void Revive()
	{
		m_reviveSecondsRemaining = 0;
		m_health = MaxHealth;
		SingletonInstance<Profile>.Instance.QueueSave(this);
		RaiseNewStatusChanged();
	}

	protected override void OnDied()
	{
		m_reviveSecondsRemaining = DetermineReviveSeconds();
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	/// <summary>
	/// A defender of the opponent's dungeon starts the PvP raid at full health.
	/// </summary>
	public void OnPvPSpawn()
	{
		m_reviveSecondsRemaining = 0;
		m_health = MaxHealth;
	}

	/// <summary>
	/// Time runs the spells and the revive timer down; the defender revives when it ends.
	/// </summary>
	public void UpdateTime(double deltaTime)
	{
		m_activeSpell.UpdateTime(deltaTime);
		m_passiveSpell.UpdateTime(deltaTime);
		if (IsAlive() || !IsOwned)
		{
			return;
		}

		m_reviveSecondsRemaining -= deltaTime;
		if (m_reviveSecondsRemaining <= 0)
		{
			Revive();
		}
	}

	/// <summary>
	/// Skipped while the defender holds a remote dungeon's state, until LoadProfile.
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
		value.BulkSet("Health", m_health);
		value.BulkSet("ReviveSeconds", m_reviveSecondsRemaining);
		// The active spell keeps its cooldown in the same entry.
		m_activeSpell.SaveProfile(value);
		value.FinishBulk();
	}

	/// <summary>
	/// With no saved entry the defender is locked at level 1 with no duplicates and full health.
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
			m_health = Mathf.Min(value.Get<int>("Health", MaxHealth), MaxHealth);
			m_reviveSecondsRemaining = value.Get<double>("ReviveSeconds");
			m_activeSpell.LoadProfile(value);
		}
		else
		{
			m_lockState = LockState.Locked;
			m_level = 1;
			m_duplicates = 0;
			m_isNew = false;
			m_hasSeenInCollection = false;
			m_health = MaxHealth;
			m_reviveSecondsRemaining = 0;
			m_activeSpell.LoadProfile(null);
		}
	}

	public void PostLoadProfile()
	{
	}

	/// <summary>
	/// The player's own level and health, also while the defender holds a remote dungeon's state:
	/// those a PvP raider of it has.
	/// </summary>
	public int OwnLevel { get { return m_isRemote ? m_ownLevel : m_level; } }
	public int OwnHealth { get { return m_isRemote ? m_ownHealth : m_health; } }

	/// <summary>
	/// Makes this the defender of a remote dungeon: owned, at the given level, at full health.
	/// Nothing is saved; RestoreLocalDungeon loads the player's own state again.
	/// </summary>
	public void SetRemoteState(bool owned, int level)
	{
		if (!m_isRemote)
		{
			m_ownLevel = m_level;
			m_ownHealth = m_health;
		}
		m_isRemote = true;
		m_lockState = owned ? LockState.Owned : LockState.Locked;
		m_level = Mathf.Min(Mathf.Max(level, 1), MaxLevel);
		m_health = MaxHealth;
		m_reviveSecondsRemaining = 0;
	}
}

using System;
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// The monster collection: one Defender per row of the CharacterDatabase, with the level, unlock
/// and spell tables they read. It revives defenders for gems, swaps in an opponent's monsters while a
/// PvP raid is fought in their dungeon, and keeps each defender's state in the profile.
/// </summary>
public class CharacterManager : MonoBehaviour, ICollectableManager, IDataLoadable, IProfileDelegate, IInitialised, IUpdatable
{
	/// <summary>
	/// Raised with the defender and quantity when a defender is levelled up.
	/// </summary>
	public Action<Defender, int> OnDefenderPurchased;

	/// <summary>
	/// Raised when a defender becomes new (adopted) or stops being new.
	/// </summary>
	public Action OnNewStatusChanged;

	/// <summary>
	/// Gems asked for each minute of revive time skipped.
	/// </summary>
	[SerializeField]
	private float m_reviveCostPerMinute = 1.0f;

	private CharacterDatabase m_characterDatabase;
	private CharacterLevelDatabase m_characterLevelDatabase;
	private CharacterUnlockDatabase m_characterUnlockDatabase;
	private CharacterVisualDatabase m_characterVisualDatabase;
	private SpellDatabase m_spellDatabase;
	private SpellEffectDatabase m_spellEffectDatabase;

	private readonly List<Defender> m_defenders = new List<Defender>();
	private readonly List<ICollectable> m_collectables = new List<ICollectable>();

	public CharacterDatabase CharacterDatabase { get { return m_characterDatabase; } }
	public CharacterLevelDatabase CharacterLevelDatabase { get { return m_characterLevelDatabase; } }
	public CharacterUnlockDatabase CharacterUnlockDatabase { get { return m_characterUnlockDatabase; } }
	public SpellDatabase SpellDatabase { get { return m_spellDatabase; } }
	public SpellEffectDatabase SpellEffectDatabase { get { return m_spellEffectDatabase; } }

	public List<Defender> Defenders { get { return m_defenders; } }
	public List<ICollectable> Collectables { get { return m_collectables; } }
	public float ReviveCostPerMinute { get { return m_reviveCostPerMinute; } }

	/// <summary>
	/// False while the active defence setup is an opponent's dungeon.
	/// </summary>
	public bool InOwnDungeon
	{
		get { return ManagerCollection.Get<DefenseSetupManager>().SetupType != DefenseSetupType.OpponentPvPDefense; }
	}

	/// <summary>
	/// True while the player arranges the defence other players attack.
	/// </summary>
	public bool InPvPDefenseSetup
	{
		get { return ManagerCollection.Get<DefenseSetupManager>().SetupType == DefenseSetupType.OwnPvPDefense; }
	}

	/// <summary>
	/// The spell tables load first: every monster's spells are made from them.
	/// </summary>
	public void LoadData(IDataLoader loader)
	{
		loader.Load(SpellDatabase.ResourcesDataFile, ref m_spellDatabase);
		loader.Load(SpellEffectDatabase.ResourcesDataFile, ref m_spellEffectDatabase);
		loader.Load(CharacterDatabase.ResourcesDataFile, ref m_characterDatabase);
		loader.Load(CharacterLevelDatabase.ResourcesDataFile, ref m_characterLevelDatabase);
		loader.Load(CharacterUnlockDatabase.ResourcesDataFile, ref m_characterUnlockDatabase);
		loader.Load(CharacterVisualDatabase.ResourcesDataFile, ref m_characterVisualDatabase);

		m_defenders.Clear();
		m_collectables.Clear();
		for (int i = 0; i < m_characterDatabase.Count; i++)
		{
			CharacterDefinition definition = m_characterDatabase[i];
			// Monsters that can never be owned (the auditors' raiders) are not collected.
			if (definition.CanBeOwned)
			{
				var defender = new Defender(this, definition);
				m_defenders.Add(defender);
				m_collectables.Add(defender);
			}
		}
	}

	public ICollectable GetCollectableById(string id)
	{
		return GetDefenderByStringId(id);
	}

	public Defender GetDefenderByStringId(string id)
	{
		return m_defenders.Find(d => d.Id == id);
	}

	/// <summary>
	/// The defender the current defence setup puts in the room; null when it has none.
	/// </summary>
	public Defender GetDefender(int environmentIndex, int roomIndex)
	{
		return ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().GetAssignedDefender(environmentIndex, roomIndex);
	}

	/// <summary>
	/// The look of the monster of this definition; null when the visual table has no row for it.
	/// </summary>
	public ACollectableVisualDefinition FindVisualsFromDefinition(CharacterDefinition definition)
	{
		return m_characterVisualDatabase.FindVisualDefinition(definition.ID);
	}

	public int OwnedDefendersCount()
	{
		return m_defenders.FindAll(d => d.IsOwned).Count;
	}

	/// <summary>
	/// The definitions of the defenders that are unlocked or owned.
	/// </summary>
	public List<CharacterDefinition> GetUnlockedMonsters()
	{
		return m_defenders.FindAll(d => d.IsUnlocked).ConvertAll(d => d.Definition);
	}

	/// <summary>
	/// Unlocks every defender whose unlock row names this location, or one before it.
	/// </summary>
	public void UnlockDefendersForLocation(int environmentIndex)
	{
		foreach (Defender defender in m_defenders)
		{
			CharacterUnlockDefinition unlock = m_characterUnlockDatabase.GetDefinitionByStringId(defender.Id);
			int location;
			if (unlock != null && int.TryParse(unlock.UnlockLocation, out location) && location <= environmentIndex)
			{
				defender.Unlock();
			}
		}
	}

	/// <summary>
	/// The monster that stands for the player in a location's results: its strongest defender
	/// there, else the strongest owned one; null with none owned.
	/// </summary>
	public string GetAvatarMonsterID(int environmentIndex)
	{
		Defender best = null;
		foreach (Defender defender in m_defenders)
		{
			if (!defender.IsOwned)
			{
				continue;
			}

			bool here = defender.EnvironmentIndex == environmentIndex;
			bool bestHere = best != null && best.EnvironmentIndex == environmentIndex;
			if (best == null || (here && !bestHere) || (here == bestHere && defender.DeterminePowerLevel(Character.Side.Defense) > best.DeterminePowerLevel(Character.Side.Defense)))
			{
				best = defender;
			}
		}
		return best != null ? best.Id : null;
	}

	/// <summary>
	/// Revives the dead defender of the room now, for the gems its remaining revive time costs.
	/// False when the room has no dead defender or the gems are not there.
	/// </summary>
	public bool ReviveDefender(int environmentIndex, int roomIndex, string cause)
	{
		Defender defender = GetDefender(environmentIndex, roomIndex);
		if (defender == null || defender.IsAlive())
		{
			return false;
		}

		int cost = defender.DetermineCostToReviveNow();
		if (!Profile.Instance.GetWallet(Currency.PremiumCurrency).Spend(cost, EconomyTracking.Context.None, "Revive " + cause))
		{
			return false;
		}

		Tracking.TrackReviveAnalytics(defender, cause);
		defender.Revive();
		return true;
	}

	/// <summary>
	/// True when every monster of a remote dungeon is one this game knows.
	/// </summary>
	public bool MonstersAreValid(AppServer.UserState userState)
	{
		if (userState.mon == null)
		{
			return true;
		}

		foreach (AppServer.Monster monster in userState.mon)
		{
			if (GetDefenderByStringId(monster.id) == null)
			{
				DKCLog.Warning("Unknown monster {0} in remote dungeon", monster.id);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Turns the defenders into the opponent's: those the remote dungeon holds are owned at its
	/// levels, the rest not owned. Save the profile first; RestoreLocalDungeon reads it back.
	/// </summary>
	public void LoadRemoteDungeon(AppServer.UserState userState)
	{
		foreach (Defender defender in m_defenders)
		{
			defender.SetRemoteState(false, 1);
		}

		if (userState.mon == null)
		{
			return;
		}

		foreach (AppServer.Monster monster in userState.mon)
		{
			Defender defender = GetDefenderByStringId(monster.id);
			if (defender != null)
			{
				defender.SetRemoteState(true, monster.lvl);
			}
		}
	}

	public void RestoreLocalDungeon()
	{
		LoadProfile();
	}

	public void SaveProfile()
	{
		foreach (Defender defender in m_defenders)
		{
			defender.SaveProfile();
		}
	}

	public void LoadProfile()
	{
		foreach (Defender defender in m_defenders)
		{
			defender.LoadProfile();
		}
	}

	public void PostLoadProfile()
	{
	}

	/// <summary>
	/// The monsters of the first location are there to be found from the start, those of a later
	/// one once its first room is bought.
	/// </summary>
	public void Initialise()
	{
		var generators = ManagerCollection.Get<CurrencyGeneratorManager>();
		UnlockDefendersForLocation(Mathf.Max(0, generators.GeneratorGroupsUnlocked - 1));
		generators.OnGeneratorGroupPurchased += UnlockDefendersForLocation;
	}

	public void UpdateTime(double deltaTime)
	{
		foreach (Defender defender in m_defenders)
		{
			defender.UpdateTime(deltaTime);
		}
	}

	public void AddTime(double deltaTime)
	{
		UpdateTime(deltaTime);
	}
}

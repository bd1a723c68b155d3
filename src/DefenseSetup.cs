using System.Collections.Generic;
using MelriLor.Core.Storage;

/// <summary>
/// One arrangement of the dungeon's defence: at most one defender and one trap in each room of
/// each location, and each defender or trap in one room at most.
/// </summary>
public class DefenseSetup
{
	private readonly DefenseSetupManager m_manager;
	private readonly DefenseSetupType m_type;
	private readonly Dictionary<(int, int), Defender> m_defenders = new Dictionary<(int, int), Defender>();
	private readonly Dictionary<(int, int), Trap> m_traps = new Dictionary<(int, int), Trap>();
	private readonly List<Defender> m_defenderList = new List<Defender>();

	public DefenseSetup(DefenseSetupManager manager, DefenseSetupType type)
	{
		m_manager = manager;
		m_type = type;
		Active = true;
	}

	public DefenseSetupType Type { get { return m_type; } }

	/// <summary>
	/// An opponent's setup stays inactive from its load until its raid starts.
	/// </summary>
	public bool Active { get; set; }

	/// <summary>
	/// The assigned defenders.
	/// </summary>
	public List<Defender> Defenders { get { return m_defenderList; } }

	public Defender GetAssignedDefender(int environmentIndex, int roomIndex)
	{
		Defender defender;
		return m_defenders.TryGetValue((environmentIndex, roomIndex), out defender) ? defender : null;
	}

	public Trap GetAssignedTrap(int environmentIndex, int roomIndex)
	{
		Trap trap;
		return m_traps.TryGetValue((environmentIndex, roomIndex), out trap) ? trap : null;
	}

	public bool FindDefenderAssignment(Defender defender, out int environmentIndex, out int roomIndex)
	{
		foreach (KeyValuePair<(int, int), Defender> pair in m_defenders)
		{
			if (pair.Value == defender)
			{
				(environmentIndex, roomIndex) = pair.Key;
				return true;
			}
		}
		environmentIndex = -1;
		roomIndex = -1;
		return false;
	}

	public bool FindTrapAssignment(string trapId, out int environmentIndex, out int roomIndex)
	{
		foreach (KeyValuePair<(int, int), Trap> pair in m_traps)
		{
			if (pair.Value.Id == trapId)
			{
				(environmentIndex, roomIndex) = pair.Key;
				return true;
			}
		}
		environmentIndex = -1;
		roomIndex = -1;
		return false;
	}

	/// <summary>
	/// Puts an owned defender in the room, moving it from the room it held; the defender that was
	/// in the room leaves it. False for a defender not owned.
	/// </summary>
	public bool AssignDefender(Defender defender, int environmentIndex, int roomIndex)
	{
		if (defender == null || !defender.IsOwned)
		{
			return false;
		}

		UnassignDefender(defender);
		Defender previous = GetAssignedDefender(environmentIndex, roomIndex);
		if (previous != null)
		{
			UnassignDefender(previous);
		}

		m_defenders[(environmentIndex, roomIndex)] = defender;
		m_defenderList.Add(defender);
		m_manager.OnSetupChanged(this);
		if (m_manager.OnDefenderAssigned != null)
		{
			m_manager.OnDefenderAssigned(defender, environmentIndex, roomIndex);
		}
		return true;
	}

	public void UnassignDefender(Defender defender)
	{
		int environmentIndex, roomIndex;
		if (!FindDefenderAssignment(defender, out environmentIndex, out roomIndex))
		{
			return;
		}

		m_defenders.Remove((environmentIndex, roomIndex));
		m_defenderList.Remove(defender);
		m_manager.OnSetupChanged(this);
		if (m_manager.OnDefenderAssigned != null)
		{
			m_manager.OnDefenderAssigned(defender, environmentIndex, roomIndex);
		}
	}

	/// <summary>
	/// Places the owned trap of that id in the room, moving it from the room it held; the trap that
	/// was in the room leaves it. False for an unknown id or a trap not owned.
	/// </summary>
	public bool AssignTrap(string trapId, int environmentIndex, int roomIndex)
	{
		Trap trap = ManagerCollection.Get<TrapManager>().GetTrapByStringId(trapId);
		if (trap == null || !trap.IsOwned)
		{
			return false;
		}

		UnassignTrap(trap);
		Trap previous = GetAssignedTrap(environmentIndex, roomIndex);
		if (previous != null)
		{
			UnassignTrap(previous);
		}

		m_traps[(environmentIndex, roomIndex)] = trap;
		m_manager.OnSetupChanged(this);
		if (m_manager.OnTrapAssigned != null)
		{
			m_manager.OnTrapAssigned(trap, environmentIndex, roomIndex);
		}
		return true;
	}

	public void UnassignTrap(Trap trap)
	{
		int environmentIndex, roomIndex;
		if (!FindTrapAssignment(trap.Id, out environmentIndex, out roomIndex))
		{
			return;
		}

		m_traps.Remove((environmentIndex, roomIndex));
		m_manager.OnSetupChanged(this);
		if (m_manager.OnTrapAssigned != null)
		{
			m_manager.OnTrapAssigned(trap, environmentIndex, roomIndex);
		}
	}

	/// <summary>
	/// The power of the defenders and traps in one location.
	/// </summary>
	public float CalculatePowerLevelForLocation(int environmentIndex, Character.Side side)
	{
		float power = 0.0f;
		foreach (KeyValuePair<(int, int), Defender> pair in m_defenders)
		{
			if (pair.Key.Item1 == environmentIndex)
			{
				power += pair.Value.DeterminePowerLevel(side);
			}
		}
		foreach (KeyValuePair<(int, int), Trap> pair in m_traps)
		{
			if (pair.Key.Item1 == environmentIndex)
			{
				power += pair.Value.DeterminePowerLevel();
			}
		}
		return power;
	}

	/// <summary>
	/// The power of every defender and trap placed.
	/// </summary>
	public float CalculatePowerLevel(Character.Side side)
	{
		float power = 0.0f;
		foreach (Defender defender in m_defenders.Values)
		{
			power += defender.DeterminePowerLevel(side);
		}
		foreach (Trap trap in m_traps.Values)
		{
			power += trap.DeterminePowerLevel();
		}
		return power;
	}

	/// <summary>
	/// Places the monsters and traps of a remote dungeon where it has them, at its levels. The
	/// monsters must already be the opponent's (CharacterManager.LoadRemoteDungeon).
	/// </summary>
	public void LoadRemoteDungeon(AppServer.UserState userState)
	{
		Clear();
		var characterManager = ManagerCollection.Get<CharacterManager>();
		if (userState.mon != null)
		{
			foreach (AppServer.Monster monster in userState.mon)
			{
				AssignDefender(characterManager.GetDefenderByStringId(monster.id), monster.loc, monster.rm);
			}
		}

		if (userState.tra != null)
		{
			var trapManager = ManagerCollection.Get<TrapManager>();
			trapManager.SaveProfile();
			trapManager.LoadRemoteDungeon(userState.tra);
			foreach (AppServer.Trap trap in userState.tra)
			{
				AssignTrap(trap.id, trap.loc, trap.rm);
			}
		}
	}

	/// <summary>
	/// Empties the setup and gives the traps their own state back.
	/// </summary>
	public void UnloadRemoteDungeon()
	{
		Clear();
		ManagerCollection.Get<TrapManager>().RestoreLocalDungeon();
	}

	private void Clear()
	{
		m_defenders.Clear();
		m_defenderList.Clear();
		m_traps.Clear();
	}

	public void SaveCharactersForUserState(out List<AppServer.Monster> monsters)
	{
		monsters = new List<AppServer.Monster>(m_defenders.Count);
		foreach (KeyValuePair<(int, int), Defender> pair in m_defenders)
		{
			var monster = new AppServer.Monster();
			monster.id = pair.Value.Id;
			monster.lvl = pair.Value.Level;
			monster.loc = pair.Key.Item1;
			monster.rm = pair.Key.Item2;
			monsters.Add(monster);
		}
	}

	public void SaveTrapsForUserState(out List<AppServer.Trap> traps)
	{
		traps = new List<AppServer.Trap>(m_traps.Count);
		foreach (KeyValuePair<(int, int), Trap> pair in m_traps)
		{
			var trap = new AppServer.Trap();
			trap.id = pair.Value.Id;
			trap.lvl = pair.Value.Level;
			trap.loc = pair.Key.Item1;
			trap.rm = pair.Key.Item2;
			traps.Add(trap);
		}
	}

	/// <summary>
	/// Each placement is kept under its room ("D0_2" holds the defender of location 0, room 2;
	/// "T0_2" the trap), valued by the id.
	/// </summary>
	public void Save(DictionaryValue value)
	{
		value.BulkClear();
		foreach (KeyValuePair<(int, int), Defender> pair in m_defenders)
		{
			value.BulkSet(string.Format("D{0}_{1}", pair.Key.Item1, pair.Key.Item2), pair.Value.Id);
		}
		foreach (KeyValuePair<(int, int), Trap> pair in m_traps)
		{
			value.BulkSet(string.Format("T{0}_{1}", pair.Key.Item1, pair.Key.Item2), pair.Value.Id);
		}
		value.FinishBulk();
	}

	public void Load(DictionaryValue value)
	{
		Clear();
		var characterManager = ManagerCollection.Get<CharacterManager>();
		var trapManager = ManagerCollection.Get<TrapManager>();
		foreach (KeyValuePair<string, Value> pair in value)
		{
			string[] room = pair.Key.Substring(1).Split('_');
			int environmentIndex, roomIndex;
			if (room.Length != 2 || !int.TryParse(room[0], out environmentIndex) || !int.TryParse(room[1], out roomIndex))
			{
				continue;
			}

			string id = pair.Value;
			if (pair.Key[0] == 'D')
			{
				Defender defender = characterManager.GetDefenderByStringId(id);
				if (defender != null && defender.IsOwned)
				{
					m_defenders[(environmentIndex, roomIndex)] = defender;
					m_defenderList.Add(defender);
				}
			}
			else if (pair.Key[0] == 'T')
			{
				Trap trap = trapManager.GetTrapByStringId(id);
				if (trap != null && trap.IsOwned)
				{
					m_traps[(environmentIndex, roomIndex)] = trap;
				}
			}
		}
	}
}

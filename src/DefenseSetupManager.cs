using System;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// Keeps a defence setup of each type and which one the dungeon uses now: the player's own
/// against audits, the player's own for PvP while it is arranged, or an opponent's during a PvP
/// raid. The player's own setups are kept in the profile.
/// </summary>
public class DefenseSetupManager : MonoBehaviour, IProfileDelegate
{
	private const string ProfileKeyPrefix = "DefenseSetup.";

	/// <summary>
	/// Raised with the defender and room when a defender comes into a room or leaves it.
	/// </summary>
	public Action<Defender, int, int> OnDefenderAssigned;

	/// <summary>
	/// Raised with the trap and room when a trap comes into a room or leaves it.
	/// </summary>
	public Action<Trap, int, int> OnTrapAssigned;

	private readonly DefenseSetup[] m_setups = new DefenseSetup[3];
	private DefenseSetupType m_setupType = DefenseSetupType.OwnAuditDefense;

	void Awake()
	{
		for (int i = 0; i < m_setups.Length; i++)
		{
			m_setups[i] = new DefenseSetup(this, (DefenseSetupType)i);
		}
	}

	public DefenseSetupType SetupType { get { return m_setupType; } }

	public DefenseSetup GetDefenseSetup(DefenseSetupType type)
	{
		return m_setups[(int)type];
	}

	public DefenseSetup GetCurrentDefenseSetup()
	{
		return GetDefenseSetup(m_setupType);
	}

	/// <summary>
	/// The player's own PvP defence is arranged on its screen, the rooms showing that setup.
	/// </summary>
	public void ChangeActiveSetupType(DefenseSetupType type)
	{
		m_setupType = type;
		if (type == DefenseSetupType.OwnPvPDefense)
		{
			UserInterfaceManager.Instance.PVPDefenseSetupUI.gameObject.SetActive(true);
			ShowCurrentSetup();
		}
	}

	/// <summary>
	/// The rooms read the current setup again, as they do when the shown location changes.
	/// </summary>
	public void ShowCurrentSetup()
	{
		EnvironmentManager.Instance.ChangeEnvironment(EnvironmentManager.CurrentEnvironmentIndex);
	}

	/// <summary>
	/// A change to one of the player's own setups is saved; an opponent's is never kept.
	/// </summary>
	public void OnSetupChanged(DefenseSetup setup)
	{
		if (setup.Type != DefenseSetupType.OpponentPvPDefense)
		{
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	public void SaveProfile()
	{
		Save(DefenseSetupType.OwnAuditDefense);
		Save(DefenseSetupType.OwnPvPDefense);
	}

	private void Save(DefenseSetupType type)
	{
		GetDefenseSetup(type).Save(KeyValueStorage.GrabDictionary(ProfileKeyPrefix + type));
	}

	public void LoadProfile()
	{
	}

	/// <summary>
	/// The setups are read once the defenders and traps have loaded, so only owned ones are placed;
	/// the rooms, initialised before, then show them.
	/// </summary>
	public void PostLoadProfile()
	{
		Load(DefenseSetupType.OwnAuditDefense);
		Load(DefenseSetupType.OwnPvPDefense);
		ShowCurrentSetup();
	}

	private void Load(DefenseSetupType type)
	{
		DictionaryValue value;
		if (KeyValueStorage.TryGetKeyValue(ProfileKeyPrefix + type, out value))
		{
			GetDefenseSetup(type).Load(value);
		}
	}
}

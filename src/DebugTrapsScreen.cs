/*
 * Provides a debug tab for inspecting and changing the traps held by the TrapManager. Awake copies
 * the manager's trap list into m_traps, sorts it owned-first and then by ID, and builds the
 * dropdown from it. The dropdown index selects an entry of that copy, so the option order and the
 * m_traps order must match. Each action button changes traps through the manager and then calls
 * Populate to rebuild the labels and detail fields. SaveProfile and LoadProfile keep the selected
 * index in KeyValueStorage.
 */
using System;
using System.Collections.Generic;
using Clicker.Core;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class DebugTrapsScreen : DebugMenuTab
{
	[SerializeField]
	private Dropdown m_trapNameDropdown;

	[SerializeField]
	private Text m_idText;

	[SerializeField]
	private Text m_spellIDText;

	[SerializeField]
	private SmartText m_spellDescText;

	[SerializeField]
	private Text m_ownedText;

	[SerializeField]
	private Text m_unlockedText;

	[SerializeField]
	private Text m_assignedRoomText;

	[SerializeField]
	private Text m_levelText;

	[SerializeField]
	private Text m_chargesText;

	[SerializeField]
	private InputField m_duplicatesInput;

	[SerializeField]
	private InputField m_levelsInput;

	[SerializeField]
	private Text m_duplicatesText;

	/// <summary>
	/// Sorted only once, in Awake. A trap that becomes owned later keeps its position and only its
	/// label prefix changes.
	/// </summary>
	private List<Trap> m_traps;

	private TrapManager m_manager;

	public override void Awake()
	{
		base.Awake();
		m_manager = ManagerCollection.Get<TrapManager>();
		m_traps = new List<Trap>(m_manager.Traps);
		// The sort has to come before Populate, because the options are built in m_traps order and
		// CurrentTrap indexes m_traps by the dropdown value.
		m_traps.Sort(SortDropDown);
		Populate();
	}

	private void Update()
	{
		CurrentTrap();
	}

	public void Populate()
	{
		List<string> list = new List<string>();
		for (int i = 0; i < m_traps.Count; i++)
		{
			Trap trap = m_traps[i];
			// Owned traps get an "[X]" prefix and all others get "[]", followed by the translated
			// name.
			string arg = ((!trap.IsOwned) ? "[]" : "[X]");
			string item = $"{arg}{Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetTrapName(trap.Definition.ID))}";
			list.Add(item);
		}
		m_trapNameDropdown.ClearOptions();
		m_trapNameDropdown.AddOptions(list);
		Trap trap2 = CurrentTrap();
		if (trap2 != null)
		{
			DefenseSetup currentDefenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
			int environmentIndex;
			int roomIndex;
			// Reports whether the trap sits in a room of the current defense setup and, when it
			// does, outputs the indices used below for the room name.
			bool flag = currentDefenseSetup.FindTrapAssignment(trap2.Definition.ID, out environmentIndex, out roomIndex);
			m_idText.text = trap2.Definition.ID;
			m_ownedText.text = ((!trap2.IsOwned) ? "No" : "Yes");
			m_unlockedText.text = ((!trap2.IsUnlocked) ? "No" : "Yes");
			m_levelText.text = $"{trap2.Level} / {trap2.MaxLevel}";
			m_duplicatesText.text = $"{trap2.Duplicates} / {trap2.DuplicatesRequiredForNextLevel()}";
			m_chargesText.text = $"{trap2.Charges} / {trap2.MaxCharges}";
			m_assignedRoomText.text = ((!flag) ? "Not Assigned" : LocalisationStrings.GetRoomName(environmentIndex, roomIndex));
			m_spellIDText.text = trap2.Definition.SpellID;
			SpellDefinition definitionByStringId = ManagerCollection.Get<CharacterManager>().SpellDatabase.GetDefinitionByStringId(trap2.Definition.SpellID);
			m_spellDescText.text = LocalisationStrings.GetFullSpellDescription(trap2, definitionByStringId);
		}
	}

	public void RandomAssignTrap()
	{
		Trap trap = CurrentTrap();
		if (trap == null)
		{
			return;
		}
		// Int Random.Range excludes its upper bound, so 3 unlocked groups give 0, 1 or 2. The trap
		// is assigned only when the chosen group is purchased and the chosen generator is owned.
		// Otherwise nothing changes and the tab just redraws.
		int num = UnityEngine.Random.Range(0, SingletonInstance<CurrencyGeneratorManager>.Instance.GeneratorGroupsUnlocked);
		if (SingletonInstance<CurrencyGeneratorManager>.Instance.GetCurrencyGeneratorGroup(num).IsPurchased)
		{
			int num2 = UnityEngine.Random.Range(0, SingletonInstance<CurrencyGeneratorManager>.Instance.GetCurrencyGeneratorGroup(num).CountUnlockedGenerators());
			if (SingletonInstance<CurrencyGeneratorManager>.Instance.IsGeneratorOwned(num, num2))
			{
				DefenseSetup currentDefenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
				currentDefenseSetup.AssignTrap(trap.Definition.ID, num, num2);
			}
		}
		Populate();
	}

	public void RandomAssignAll()
	{
		int generatorGroupsUnlocked = SingletonInstance<CurrencyGeneratorManager>.Instance.GeneratorGroupsUnlocked;
		// Maps each unlocked group index to the indices of its unlocked generators. The next loop
		// removes each room that already holds an assigned trap, which leaves the free rooms for
		// each group.
		Dictionary<int, List<int>> dictionary = new Dictionary<int, List<int>>();
		for (int i = 0; i < SingletonInstance<CurrencyGeneratorManager>.Instance.GeneratorGroupsUnlocked; i++)
		{
			List<int> list = new List<int>();
			for (int j = 0; j < SingletonInstance<CurrencyGeneratorManager>.Instance.GetCurrencyGeneratorGroup(i).CountUnlockedGenerators(); j++)
			{
				list.Add(j);
			}
			dictionary.Add(i, list);
		}
		List<Trap> list2 = new List<Trap>(ManagerCollection.Get<TrapManager>().Traps);
		for (int k = 0; k < list2.Count; k++)
		{
			Trap trap = list2[k];
			if (trap.IsAssigned())
			{
				dictionary[trap.EnvironmentIndex].Remove(trap.RoomIndex);
			}
		}
		list2.Shuffle();
		Populate();
	}

	/// <summary>
	/// Indexes m_traps directly with the dropdown value. It never returns null, and it throws if
	/// the value is out of range, as it is with an empty trap list.
	/// </summary>
	private Trap CurrentTrap()
	{
		return m_traps[m_trapNameDropdown.value];
	}

	public void ChangeTrap(bool increment)
	{
		int value = m_trapNameDropdown.value;
		int count = m_trapNameDropdown.options.Count;
		// Wraps around in both directions. With 5 options, stepping up from 4 gives (4+1+5)%5 = 0,
		// and stepping down from 0 gives (0-1+5)%5 = 4. Adding count keeps the left operand
		// non-negative before the modulo.
		if (increment)
		{
			m_trapNameDropdown.value = (value + 1 + count) % count;
		}
		else
		{
			m_trapNameDropdown.value = (value - 1 + count) % count;
		}
		Populate();
	}

	/// <summary>
	/// The index argument is unused, because Populate reads the selection from the dropdown value.
	/// </summary>
	public void SetTrap(int index)
	{
		Populate();
	}

	public void PromoteTrap()
	{
		// Input that is not a number does nothing. CanLevelUp is checked once before the loop, and
		// then LevelUp runs the parsed number of times, which is no times for zero or a negative
		// number.
		int result = 0;
		if (int.TryParse(m_levelsInput.text, out result))
		{
			Trap trap = CurrentTrap();
			if (trap.CanLevelUp())
			{
				for (int i = 0; i < result; i++)
				{
					trap.LevelUp();
				}
			}
			Populate();
		}
	}

	public void LevelAllTraps()
	{
		int result = 0;
		if (int.TryParse(m_levelsInput.text, out result))
		{
			for (int i = 0; i < m_manager.Traps.Count; i++)
			{
				Trap trap = m_manager.Traps[i];
				if (trap.IsOwned)
				{
					for (int j = 0; j < result; j++)
					{
						trap.LevelUp();
					}
				}
			}
			Populate();
		}
	}

	public void AddDuplicatesAll()
	{
		int result = 0;
		// Adds the parsed amount to every owned trap. Unowned traps are skipped.
		if (int.TryParse(m_duplicatesInput.text, out result))
		{
			for (int i = 0; i < m_manager.Traps.Count; i++)
			{
				Trap trap = m_manager.Traps[i];
				if (trap.IsOwned)
				{
					AddDuplicatesToTrap(trap, result);
				}
			}
			Populate();
		}
	}

	private void AddDuplicatesToTrap(Trap trap, int amount)
	{
		trap.AddDuplicates(amount);
	}

	public void AddDuplicates()
	{
		int result = 0;
		if (int.TryParse(m_duplicatesInput.text, out result))
		{
			AddDuplicatesToTrap(CurrentTrap(), result);
			Populate();
		}
	}

	public void UnlockAllTraps()
	{
		for (int i = 0; i < m_manager.Traps.Count; i++)
		{
			Trap trap = m_manager.Traps[i];
			if (trap.CanBeUnlocked)
			{
				trap.Unlock();
			}
		}
		Populate();
	}

	/// <summary>
	/// Unlocks every trap that can be unlocked and gives each trap that is not yet owned a single
	/// duplicate. Owned traps receive nothing extra.
	/// </summary>
	public void BuyAllTraps()
	{
		for (int i = 0; i < m_manager.Traps.Count; i++)
		{
			Trap trap = m_manager.Traps[i];
			if (trap.CanBeUnlocked)
			{
				trap.Unlock();
			}
			if (!trap.IsOwned)
			{
				trap.AddDuplicates(1);
			}
		}
		Populate();
	}

	public void BuyTrap()
	{
		Trap trap = CurrentTrap();
		trap.Adopt();
		Populate();
	}

	public override void SaveProfile()
	{
		// Stores the dropdown index rather than the trap ID, so the restored selection is
		// whichever trap sits at that position in the sorted list.
		KeyValueStorage.SetValue("DebugTraps.SelectedTrap", m_trapNameDropdown.value);
	}

	public override void LoadProfile()
	{
		// Falls back to 0, the first trap in sorted order, when no value has been saved.
		m_trapNameDropdown.value = (int)KeyValueStorage.GetValue("DebugTraps.SelectedTrap", 0);
	}

	/// <summary>
	/// Comparer for List.Sort that puts owned traps before unowned ones and orders each group by ID
	/// using the culture-sensitive string CompareTo. For example, an owned trap with ID "b" sorts
	/// before an unowned trap with ID "a".
	/// </summary>
	private static int SortDropDown(Trap a, Trap b)
	{
		if (a.IsOwned != b.IsOwned)
		{
			if (a.IsOwned)
			{
				return -1;
			}
			return 1;
		}
		return a.Definition.ID.CompareTo(b.Definition.ID);
	}
}

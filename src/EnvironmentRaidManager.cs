using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The raid side of the dungeon view: its raid locators give the floors' measures (the floors are
/// alike), and the spell visuals playing in the dungeon show only while their location is shown.
/// </summary>
public class EnvironmentRaidManager : MonoBehaviour
{
	[SerializeField]
	private RaidLocators m_raidLocators;

	private readonly List<SpellVisual> m_spellVisuals = new List<SpellVisual>();

	public RaidLocators RaidLocators { get { return m_raidLocators; } }

	private void OnEnable()
	{
		EnvironmentManager.Instance.OnEnvironmentIndexChanged += ShowSpellVisuals;
	}

	private void OnDisable()
	{
		EnvironmentManager.Instance.OnEnvironmentIndexChanged -= ShowSpellVisuals;
	}

	/// <summary>
	/// Each defender and trap of the collection gets its view, made from RaidManager's templates;
	/// a view stands on its room's floor while it is placed in the shown location.
	/// </summary>
	public void Initialise()
	{
		RaidManager raidManager = ManagerCollection.Get<RaidManager>();
		foreach (Defender defender in ManagerCollection.Get<CharacterManager>().Defenders)
		{
			RaidDefender view = Instantiate(raidManager.DefenderTemplate, transform, false).GetComponent<RaidDefender>();
			view.Initialise(defender);
			view.gameObject.SetActive(true);
		}
		foreach (Trap trap in ManagerCollection.Get<TrapManager>().Traps)
		{
			RaidTrap view = Instantiate(raidManager.TrapTemplate, transform, false).GetComponent<RaidTrap>();
			view.Initialise(trap);
			view.gameObject.SetActive(true);
		}
	}

	public void AddSpellVisual(SpellVisual spellVisual)
	{
		m_spellVisuals.Add(spellVisual);
		Show(spellVisual);
	}

	public void RemoveSpellVisual(SpellVisual spellVisual)
	{
		m_spellVisuals.Remove(spellVisual);
	}

	private void ShowSpellVisuals()
	{
		for (int i = 0; i < m_spellVisuals.Count; i++)
		{
			Show(m_spellVisuals[i]);
		}
	}

	private static void Show(SpellVisual spellVisual)
	{
		spellVisual.gameObject.SetActive(spellVisual.EnvironmentIndex == EnvironmentManager.CurrentEnvironmentIndex);
	}
}

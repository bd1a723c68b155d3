using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The raid side of the dungeon view: its raid locators give the floors' measures (the floors are
/// alike), the spell visuals playing in the dungeon show only while their location is shown (all of
/// them in an opponent's dungeon), and the raid's shots and their impacts show.
/// </summary>
public class EnvironmentRaidManager : MonoBehaviour
{
	[SerializeField]
	private RaidLocators m_raidLocators;

	private readonly List<SpellVisual> m_spellVisuals = new List<SpellVisual>();
	private readonly Dictionary<Projectile, RaidProjectile> m_projectiles = new Dictionary<Projectile, RaidProjectile>();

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
		raidManager.OnProjectileAdded += AddProjectile;
		raidManager.OnProjectileRemoved += projectile => { Destroy(m_projectiles[projectile].gameObject); m_projectiles.Remove(projectile); };
		raidManager.OnProjectileImpactAdded += AddProjectileImpact;
		raidManager.OnProjectileImpactRemoved += impact => Destroy(impact.gameObject);
	}

	/// <summary>
	/// A shot shows as a copy of RaidManager's projectile template, from its attacker's place on
	/// the floor of its room, until it is done.
	/// </summary>
	private void AddProjectile(Projectile projectile)
	{
		RaidLocators locators = EnvironmentManager.GetFloor(projectile.RoomIndex).RaidLocators;
		RaidProjectile view = Instantiate(ManagerCollection.Get<RaidManager>().ProjectileTemplate, transform, false).GetComponent<RaidProjectile>();
		view.gameObject.SetActive(true);
		view.Initialise(projectile, RaidCharacter.CalculatePosition(locators.StartLocator.localPosition, locators.EndLocator.localPosition, projectile.RoomPosition));
		m_projectiles[projectile] = view;
	}

	/// <summary>
	/// Its impact, the template's RaidProjectileImpact, shows where it hit until its animation ends.
	/// </summary>
	private void AddProjectileImpact(Projectile projectile, Vector3 position)
	{
		GameObject template = ManagerCollection.Get<RaidManager>().ProjectileTemplate.GetComponentInChildren<RaidProjectileImpact>(true).gameObject;
		RaidProjectileImpact impact = Instantiate(template, EnvironmentManager.GetFloor(projectile.RoomIndex).RaidLocators.AttackerLocator, false).GetComponent<RaidProjectileImpact>();
		impact.transform.localPosition = position;
		impact.Initialise(projectile.EnvironmentIndex);
		impact.gameObject.SetActive(true);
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

	/// <summary>
	/// An opponent's dungeon shows only the location raided, where a spell card (whose location is
	/// always the first) is cast: there every spell visual shows.
	/// </summary>
	private static void Show(SpellVisual spellVisual)
	{
		spellVisual.gameObject.SetActive(!EnvironmentManager.IsInOwnDungeon || spellVisual.EnvironmentIndex == EnvironmentManager.CurrentEnvironmentIndex);
	}
}

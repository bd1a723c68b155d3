/*
 * Holds one offer definition per weekday. Each FomoCycleDefinition names nine slot strings, one
 * per rarity (common, rare and epic) for traps, spell cards and monsters, and its ID string
 * doubles as the name of a weekday. GetOffersForDayOfWeek scans the list and returns the first
 * definition whose parsed weekday matches.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "FomoDatabase", menuName = "DKC/Database/FomoDatabase")]
public class FomoCycleDatabase : SerializableDatabase<FomoCycleDefinition>
{
	public const string	ResourcesDataFile = "Data/FomoCycleDatabase";

	/// <summary>
	/// This is a linear scan in list order, so with duplicate weekdays the first one wins, and null
	/// comes back when none matches. Each comparison reparses the ID through DayId, so an ID that
	/// names no weekday throws here.
	/// </summary>
	public FomoCycleDefinition GetOffersForDayOfWeek(DayOfWeek day)
	{
		for (int i = 0; i < m_definitions.Count; ++i)
		{
			if (m_definitions[i].DayId == day)
			{
				return m_definitions[i];
			}
		}

		return null;
	}
}

[Serializable]
public class FomoCycleDefinition : DatabaseDefinition
{
	[SerializeField]
	private		string		m_fomoCycleId;

	[SerializeField]
	private		string		m_trapCommonSlot;
	[SerializeField]
	private		string		m_trapRareSlot;
	[SerializeField]
	private		string		m_trapEpicSlot;

	[SerializeField]
	private		string		m_spellCardCommonSlot;
	[SerializeField]
	private		string		m_spellCardRareSlot;
	[SerializeField]
	private		string		m_spellCardEpicSlot;

	[SerializeField]
	private		string		m_monsterCommonSlot;
	[SerializeField]
	private		string		m_monsterRareSlot;
	[SerializeField]
	private		string		m_monsterEpicSlot;

	public override string	ID
	{
		get { return m_fomoCycleId.ToString(); }
	}

	/// <summary>
	/// Parses the ID ignoring case, so "friday" yields DayOfWeek.Friday. A null or empty ID falls
	/// back to Monday, and any other text that Enum.Parse cannot map throws.
	/// </summary>
	public DayOfWeek		DayId
	{
		get
		{
			if(string.IsNullOrEmpty(m_fomoCycleId))
			{
				return DayOfWeek.Monday;
			}
			else
			{
				return (DayOfWeek)Enum.Parse(typeof(DayOfWeek), m_fomoCycleId, true);
			}
		}
	}

	public string			TrapCommonSlot		{ get { return m_trapCommonSlot; } }
	public string			TrapRareSlot		{ get { return m_trapRareSlot; } }
	public string			TrapEpicSlot		{ get { return m_trapEpicSlot; } }
															
	public string			SpellCardCommonSlot	{ get { return m_spellCardCommonSlot; } }
	public string			SpellCardRareSlot	{ get { return m_spellCardRareSlot; } }
	public string			SpellCardEpicSlot	{ get { return m_spellCardEpicSlot; } }

	/// <summary>
	/// The character slots return the fields named for monsters.
	/// </summary>
	public string			CharacterCommonSlot	{ get { return m_monsterCommonSlot; } }
	public string			CharacterRareSlot	{ get { return m_monsterRareSlot; } }
	public string			CharacterEpicSlot	{ get { return m_monsterEpicSlot; } }
}

/*
 * Holds character visual entries and finds one by ID with a linear scan that returns the first
 * match or null. It reorders the entries with the same comparisons the character stats use. The
 * projectile and spell-icon getters log a warning when their asset is unset, but they still return
 * null, so callers must handle a missing asset.
 */
using UnityEngine;

[CreateAssetMenu (fileName = "CharacterVisualDatabase", menuName = "DKC/Database/CharacterVisualDatabase")]
public class CharacterVisualDatabase : SerializableDatabase<CharacterVisualDefinition>
{
	public const string ResourcesDataFile = "Data/CharacterVisualDatabase";

	private static bool MatchID(CharacterVisualDefinition def, string id) {
		return def.ID == id;
	}

	public CharacterVisualDefinition FindVisualDefinition(string id)
	{
		for (int i = 0; i < m_definitions.Count; ++i)
		{
			if (m_definitions[i].ID == id)
			{
				return m_definitions[i];
			}
		}

		return null;
	}

	public void SortByName()
	{
		m_definitions.Sort(CharacterSortUtility.SortByName);
	}

	public void SortByRarity()
	{
		m_definitions.Sort(CharacterSortUtility.SortByRarity);
	}

	public void SortByLocation()
	{
		m_definitions.Sort(CharacterSortUtility.SortByLocation);
	}

	public void SortByType()
	{
		m_definitions.Sort(CharacterSortUtility.SortByType);
	}

	/// <summary>
	/// Orders entries by ID with string CompareTo; if the first entry has a null ID, this throws.
	/// </summary>
	protected override int SortBy(CharacterVisualDefinition objectA, CharacterVisualDefinition objectB)
	{
		CharacterVisualDefinition a = (CharacterVisualDefinition)objectA;
		CharacterVisualDefinition b = (CharacterVisualDefinition)objectB;
		return a.ID.CompareTo(b.ID);
	}
}

[System.Serializable]
public class CharacterVisualDefinition : ACollectableVisualDefinition {

	[SerializeField]
	private GameObject m_projectileTemplate;
	[SerializeField]
	private GameObject m_projectileImpactTemplate;
	[SerializeField]
	private Sprite	m_spellIcon;

	public GameObject ProjectileTemplate {
		get {
			if (m_projectileTemplate == null)
			{
				DKCLog.Warning("Missing visual prefab for visual definition {0}", ID);
			}
			return m_projectileTemplate;
		}
	}

	/// <summary>
	/// Unlike the other two asset getters, this one logs nothing when the impact template is unset.
	/// </summary>
	public GameObject ProjectileImpactTemplate {
		get {
			return m_projectileImpactTemplate;
		}
	}

	public Sprite SpellIcon {
		get { 
			if (m_spellIcon == null)
			{
				DKCLog.Warning("Missing sprite for spell {0}", ID);
			}
			return m_spellIcon; }
	}
}

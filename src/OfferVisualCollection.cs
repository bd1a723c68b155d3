/*
 * Looks up offer visual definitions by ID and sorts them by ID. Each definition pairs a prefab
 * resource with flag tags and loads that prefab as a GameObject each time Template is read.
 */
using System;
using UnityEngine;


[CreateAssetMenu(fileName = "OfferVisualCollection", menuName = "DKC/Database/OfferVisualCollection")]
public class OfferVisualCollection : SerializableDatabase<OfferVisualDefinition>
{
	public const string ResourcesDataFile = "Data/OfferVisualCollection";

	private static bool MatchID(OfferVisualDefinition def, string id)
	{
		return def.ID == id;
	}

	/// <summary>
	/// Returns the first exact, case-sensitive match in list order, or null when none matches.
	/// </summary>
	public OfferVisualDefinition FindVisualDefinition(string id)
	{
		for (int i=0; i<m_definitions.Count; ++i)
		{
			if(m_definitions[i].ID == id)
			{
				return m_definitions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Orders by string.CompareTo, which compares by culture. For example, "a" sorts before "b" and
	/// the result is negative.
	/// </summary>
	protected override int SortBy(OfferVisualDefinition objectA, OfferVisualDefinition objectB)
	{
		OfferVisualDefinition visualA = objectA;
		OfferVisualDefinition visualB = objectB;

		return visualA.ID.CompareTo(visualB.ID);
	}

}

[Serializable]
public class OfferVisualDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_id;

	[SerializeField]
	private ResourcesObject m_prefabResource;

	[SerializeField]
	[EnumFlags]
	private OfferVisualTag m_tags;

	public override string ID
	{
		get { return m_id; }
	}
	
	/// <summary>
	/// Logs a warning when the resource is not valid, but still goes on to call LoadAs.
	/// </summary>
	public GameObject Template
	{
		get
		{
			if (!m_prefabResource.IsValid())
			{
				DKCLog.Warning("Missing visual prefab for visual definition {0}", m_id);
			}

			return m_prefabResource.LoadAs<GameObject>(true, null);
		}
	}

	public OfferVisualTag Tags
	{
		get { return m_tags; }
	}
}

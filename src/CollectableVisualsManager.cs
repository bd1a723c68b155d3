using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The look of each rarity, for the screens that show collectables.
/// </summary>
public class CollectableVisualsManager : MonoBehaviour
{
	[SerializeField]
	private List<RarityVisualDefinition> m_rarities = new List<RarityVisualDefinition>();

	/// <summary>
	/// Null for a rarity with no row.
	/// </summary>
	public RarityVisualDefinition GetRarityByRarity(Rarity rarity)
	{
		return m_rarities.Find(r => r.Rarity == rarity);
	}
}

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

	/// <summary>
	/// Puts a visual and all its children on the layer, and its renderers on the sorting layer just
	/// above the given order, so that it draws in front of a canvas at that order.
	/// </summary>
	public static void SortInFront(GameObject visual, int layer, string sortingLayer, int sortingOrder)
	{
		foreach (Transform part in visual.GetComponentsInChildren<Transform>(true))
		{
			part.gameObject.layer = layer;
		}
		foreach (Renderer renderer in visual.GetComponentsInChildren<Renderer>(true))
		{
			renderer.sortingLayerName = sortingLayer;
			renderer.sortingOrder = sortingOrder + 1;
		}
	}
}

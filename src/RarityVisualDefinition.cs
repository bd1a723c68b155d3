using UnityEngine;

/// <summary>
/// How a rarity looks: the colour of the panel behind a collectable of that rarity.
/// </summary>
[System.Serializable]
public class RarityVisualDefinition
{
	[SerializeField]
	private Rarity m_rarity;
	[SerializeField]
	private Color m_infoPopupBackPanelColor;

	public Rarity Rarity { get { return m_rarity; } }
	public Color InfoPopupBackPanelColor { get { return m_infoPopupBackPanelColor; } }
}

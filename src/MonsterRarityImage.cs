/*
 * Restyles a monster UI element for a rarity by swapping frame and backdrop sprites from
 * per-rarity lookup tables, tinting every text label and setting a localised rarity name;
 * repeating the current rarity does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core.Collections;

public class MonsterRarityImage : MonoBehaviour
{
	[SerializeField] private Image m_frameSprite;
	[SerializeField] private Image m_backdropSprite;
	[SerializeField] public Text[] m_textLabels;
	[SerializeField] private Text m_rarityText;
	[SerializeField] private RaritySpriteDictionary m_characterSprites = new RaritySpriteDictionary();
	[SerializeField] private RarityBackdropDictionary m_backdropSprites = new RarityBackdropDictionary();

	/// <summary>
	/// Starts at Rarity.MAX so the first call with any other rarity passes the equality check
	/// below.
	/// </summary>
	private Rarity m_current	= Rarity.MAX;

	[System.Serializable]
	public class RaritySpriteDictionary : SerializableDictionary<Rarity, Sprite> { }

	[System.Serializable]
	public class RarityBackdropDictionary : SerializableDictionary<Rarity, Sprite> { }

	public void SetRarity(Rarity rarity)
	{
		if (m_current == rarity)
		{
			return;
		}

		m_current = rarity;

		if (m_frameSprite != null)
		{
			m_frameSprite.sprite = m_characterSprites[rarity];
		}

		// Unity's implicit bool on Object works as a null check here, like the frame check above.
		if (m_backdropSprite)
		{
			m_backdropSprite.sprite = m_backdropSprites[rarity];
		}

		for (int i = 0; i < m_textLabels.Length; i++)
		{
			// Epic and Rare get their own colours; every other rarity falls back to the common
			// text colour.
			if (rarity == Rarity.Epic)
			{
				m_textLabels[i].SetColor(ColorKeys.GetColourValue(ColorKeys.ColorNames.EpicText));
			}
			else if (rarity == Rarity.Rare)
			{
				m_textLabels[i].SetColor(ColorKeys.GetColourValue(ColorKeys.ColorNames.RareText));
			}
			else
			{
				m_textLabels[i].SetColor(ColorKeys.GetColourValue(ColorKeys.ColorNames.CommonText));
			}
		}

		if (m_rarityText != null)
		{
			m_rarityText.SetLocalisedText(LocalisationStrings.GetRarity(rarity));
		}
	}
}

using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A collectable shown as a reward: its rarity frame and its level.
/// </summary>
public class CollectablePopulator : MonoBehaviour
{
	[SerializeField] private CollectableFramePopulator m_frame;
	[SerializeField] private Text m_levelText;

	/// <summary>
	/// Shows a portrait: through the localised art table when it has a key and the image can
	/// localise, else the sprite itself.
	/// </summary>
	public static void SetPortraitImage(Sprite sprite, string key, Image image, LocaliseImage localisedImage)
	{
		if (localisedImage != null && !string.IsNullOrEmpty(key))
		{
			localisedImage.Key = key;
			localisedImage.OnLocalise();
		}
		else
		{
			image.sprite = sprite;
		}
	}

	public void SetVisible(bool val)
	{
		gameObject.SetActive(val);
	}

	public void Populate(ICollectable collectable)
	{
		m_frame.Populate(collectable);
		m_levelText.text = collectable.Level.ToString();
	}
}

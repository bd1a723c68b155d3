using UnityEngine;

/// <summary>
/// The game's named colours: the text colour of each rarity.
/// </summary>
public static class ColorKeys
{
	public enum ColorNames
	{
		CommonText,
		RareText,
		EpicText
	}

	public static Color GetColourValue(ColorNames name)
	{
		switch (name)
		{
			case ColorNames.RareText:
				return new Color(0.35f, 0.65f, 1.0f);
			case ColorNames.EpicText:
				return new Color(0.75f, 0.4f, 1.0f);
			default:
				return Color.white;
		}
	}
}

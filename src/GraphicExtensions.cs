using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colour setting for text and images, and the sprite an image shows.
/// </summary>
public static class GraphicExtensions
{
	public static void SetColor(this Graphic graphic, Color color)
	{
		graphic.color = color;
	}

	public static void SetImage(this Image image, Sprite sprite)
	{
		image.sprite = sprite;
	}
}

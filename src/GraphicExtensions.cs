using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colour setting for text and images.
/// </summary>
public static class GraphicExtensions
{
	public static void SetColor(this Graphic graphic, Color color)
	{
		graphic.color = color;
	}
}

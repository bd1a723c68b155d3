using UnityEngine.UI;

/// <summary>
/// The game's scroll rect; layouts such as ScrollRectContentLayout follow its scrolling.
/// </summary>
public class SproingyScrollRect : ScrollRect
{
}

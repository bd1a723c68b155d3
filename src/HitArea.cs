using UnityEngine;

/// <summary>
/// An area of the screen that takes the player's taps, for example a room. A tutorial step that
/// limits touches to its target registers the target's areas with HitAreaRegistry.
/// </summary>
public class HitArea : MonoBehaviour
{
}

using UnityEngine;

/// <summary>
/// A floor component: where its raid locators and UI sit, and what a tap on it does.
/// </summary>
public abstract class AFloor : MonoBehaviour, IFloor
{
    public abstract RaidLocators RaidLocators { get; }
    public abstract Transform RoomUIContainer { get; }
    public abstract Transform DamageNumberContainer { get; }

    /// <summary>
    /// Returns whether the tap was used.
    /// </summary>
    public virtual bool TapRoom(Vector3 tappedScreenPosition)
    {
        return false;
    }

    /// <summary>
    /// Returns whether the tap hit a raider.
    /// </summary>
    public abstract bool TapRaiders(Vector3 tappedScreenPosition);
}

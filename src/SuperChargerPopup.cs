using UnityEngine;

/// <summary>
/// The super charger popup: its IVI wheel spins onto the multiplier won.
/// </summary>
public class SuperChargerPopup : Popup
{
    [SerializeField]
    private IVIWheelAnimationController m_wheel;
}

using UnityEngine;

/// <summary>This class allows animation events to notify the CourierPresent of any major events that need to happen at the end of an animation clip</summary>
public class CourierPresentBoxEvent : MonoBehaviour
{
    [SerializeField]
    private CourierPresent m_courierPresent;
    /// <summary>
    /// Called by an animation event when the box breaks; this grants the reward.
    /// </summary>
    public void BoxBroke()
    {
        m_courierPresent.GiveReward();
    }
}

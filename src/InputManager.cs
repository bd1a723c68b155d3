using UnityEngine;

/// <summary>
/// Keeps which systems currently block the player's input. Each system disables input with its own
/// flag and enables it again with the same flag; input is enabled once no flag is left.
/// </summary>
public class InputManager : MonoBehaviour
{
    private InputBlockFlags m_blockedBy;

    public bool IsEnabled
    {
        get { return m_blockedBy == InputBlockFlags.None; }
    }

    public void DisableSystem(InputBlockFlags flag)
    {
        m_blockedBy |= flag;
    }

    public void EnableSystem(InputBlockFlags flag)
    {
        m_blockedBy &= ~flag;
    }
}

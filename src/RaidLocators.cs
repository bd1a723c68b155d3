using UnityEngine;

/// <summary>
/// The points of a floor that raids move between: raiders walk from the start locator to the end
/// locator, and attackers and their projectiles hang under the attacker locator, defenders and traps
/// under theirs. A logical position runs from 0 at the start to 1 at the end.
/// </summary>
public class RaidLocators : MonoBehaviour
{
    [SerializeField] private Transform m_startLocator;
    [SerializeField] private Transform m_endLocator;
    [SerializeField] private Transform m_attackerLocator;
    [SerializeField] private Transform m_defenderLocator;
    [SerializeField] private Transform m_trapLocator;

    public Transform StartLocator { get { return m_startLocator; } }
    public Transform EndLocator { get { return m_endLocator; } }
    public Transform AttackerLocator { get { return m_attackerLocator; } }
    public Transform DefenderLocator { get { return m_defenderLocator; } }
    public Transform TrapLocator { get { return m_trapLocator; } }

    /// <summary>
    /// The logical position of local x; for an attacker it is counted from the end.
    /// </summary>
    public float GetLogicalPosition(float x, bool isAttacker)
    {
        float position = (x - m_startLocator.localPosition.x) / Length;
        return isAttacker ? 1f - position : position;
    }

    /// <summary>
    /// A width in logical units; negative when the end lies left of the start.
    /// </summary>
    public float GetLogicalSize(float width)
    {
        return width / Length;
    }

    float Length
    {
        get { return m_endLocator.localPosition.x - m_startLocator.localPosition.x; }
    }
}

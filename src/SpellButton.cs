using UnityEngine;

/// <summary>
/// The spell button of a room's defender panel: pressing it casts the assigned defender's active
/// spell. Hidden while the room has no defender.
/// </summary>
public class SpellButton : MonoBehaviour
{
    private Defender m_defender;

    public void SetDefender(Defender defender)
    {
        m_defender = defender;
        gameObject.SetVisible(defender != null);
    }

    public void OnPressed()
    {
        if (m_defender != null && m_defender.IsAllowedToCastSpells())
        {
            m_defender.ActiveSpell.PlayerCast();
        }
    }
}

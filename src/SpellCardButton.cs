using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The PvP hub's spell button: each press shows the next owned spell card in the card frame, where
/// it is picked for the raid or taken out.
/// </summary>
public class SpellCardButton : MonoBehaviour
{
    [SerializeField]
    private SpellCardSelectStats m_stats;

    private int m_shown = -1;

    public void OnPressed()
    {
        List<SpellCard> owned = ManagerCollection.Get<SpellCardManager>().OwnedSpellCards();
        if (owned.Count > 0)
        {
            m_shown = (m_shown + 1) % owned.Count;
            m_stats.Show(owned[m_shown]);
        }
    }
}

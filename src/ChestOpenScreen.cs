using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The full-screen chest opening that shows what a chest gave; it stays until the player closes
/// it.
/// </summary>
public class ChestOpenScreen : Popup
{
    [SerializeField]
    private ChestOpenSummary m_summary;

    /// <summary>
    /// Lists what the chest gave; an inbox claim-all's also its monthly card payouts.
    /// </summary>
    public void Show(Chest chest, List<RewardContent> monthlyRewards = null)
    {
        if (monthlyRewards != null)
        {
            m_summary.InitialiseFromClaimAll(chest.Rewards, monthlyRewards);
            return;
        }
        m_summary.Initialise(chest.Rewards, null);
    }
}

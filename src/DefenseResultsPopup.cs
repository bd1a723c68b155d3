using System.Collections.Generic;

/// <summary>
/// The raids on the player's dungeon since the last look: each unread defence result with its
/// score. Closing it collects the scores as defence stars and marks the results read on the
/// server.
/// </summary>
public class DefenseResultsPopup : Popup
{
    private bool m_collected;

    public List<PvPDefenseResult> Results { get; private set; }

    public int Stars
    {
        get
        {
            int stars = 0;
            for (int i = 0; i < Results.Count; ++i)
            {
                stars += Results[i].GetScore();
            }
            return stars;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        Results = new List<PvPDefenseResult>(ManagerCollection.Get<LeaderboardEventManager>().UnreadDefenseResults);
    }

    public override void Close()
    {
        if (!m_collected)
        {
            m_collected = true;
            ManagerCollection.Get<StarManager>().DefenseStarWallet.Add(Stars, EconomyTracking.Context.PvP_Defence);
            ManagerCollection.Get<LeaderboardEventManager>().MarkDefenseResultsAsRead();
        }
        base.Close();
    }

    /// <summary>
    /// Back closes it the same way, so the results are collected.
    /// </summary>
    public override bool BackPressed()
    {
        Close();
        return true;
    }
}

using AppServer;
using System.Collections;
using UnityEngine;

/// <summary>
/// Shown while PVPAttackRaidManager looks for an opponent and loads their dungeon: once the
/// opponent is known it shows the match-up for a moment and closes, and the raid starts. Cancelling
/// sets ShouldAbort, which stops the matchmaking; each opening clears it.
/// </summary>
public class PVPMatchmakingPopup : Popup
{
    [SerializeField]
    private float m_matchUpSeconds = 3f;

    public static bool ShouldAbort { get; private set; }

    public PvPRaidSetup RaidSetup { get; private set; }
    public LeaderboardEntry Opponent { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        ShouldAbort = false;
    }

    public void Populate(PvPRaidSetup raidSetup, LeaderboardEntry opponent)
    {
        RaidSetup = raidSetup;
        Opponent = opponent;
        StartCoroutine(CloseAfterMatchUp());
    }

    public void CancelPressed()
    {
        ShouldAbort = true;
        Close();
    }

    private IEnumerator CloseAfterMatchUp()
    {
        yield return new WaitForSeconds(m_matchUpSeconds);
        Close();
    }
}

/*
 * Shows the time left until the daily leaderboard payout. It polls the manager every frame but
 * touches the UI only when the second count changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyPayoutTimerDisplay : MonoBehaviour
{
    [SerializeField]
    Text m_timerText = null;

    LeaderboardEventManager m_leaderboardManager = null;

    /// <summary>
    /// Starting at -1 forces the first refresh to draw, unless the manager also reports -1.
    /// </summary>
    int m_displayedEventTimerSeconds = -1;

    void Awake()
    {
        m_leaderboardManager = ManagerCollection.Get<LeaderboardEventManager>();
    }

    void Update()
    {
        RefreshPaydayTimer();
    }

    private void RefreshPaydayTimer()
    {
        int timerSeconds = m_leaderboardManager.SecondsUntilNextDailyRewardPayout;

        if (timerSeconds == m_displayedEventTimerSeconds)
        {
            return;
        }
        m_displayedEventTimerSeconds = timerSeconds;

        // Zero or negative seconds hide the text instead of showing an expired time.
        bool showText = m_displayedEventTimerSeconds > 0;

        m_timerText.gameObject.SetActive(showText);

        if (showText == true)
        {
            m_timerText.text = TimeFormatter.TimeToString(timerSeconds);
        }
    }
}

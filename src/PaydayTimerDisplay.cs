/*
 * Shows the seconds left in the current leaderboard event as formatted time, polling every frame
 * but writing the text only when the value changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaydayTimerDisplay : MonoBehaviour
{
	[SerializeField]
	private Text m_timerText;

	private LeaderboardEventManager m_leaderboardManager;

	private int m_displayedEventTimerSeconds = -1;

	private void Awake()
	{
		m_leaderboardManager = ManagerCollection.Get<LeaderboardEventManager>();
	}

	private void Update()
	{
		RefreshPaydayTimer();
	}

	private void RefreshPaydayTimer()
	{
		int num = m_leaderboardManager.RemainingSecondsInCurrentEvent;
		// Negative remaining time shows as 0, and the -1 start value forces the first write.
		num = Mathf.Max(0, num);
		if (num != m_displayedEventTimerSeconds)
		{
			m_displayedEventTimerSeconds = num;
			if (num > 0)
			{
				m_timerText.text = TimeFormatter.TimeToString(num, 0);
			}
			else
			{
				m_timerText.text = TimeFormatter.TimeToString(0.0, 0);
			}
		}
	}
}

/*
 * Lays out leaderboard rows below the top three, reusing a pool of row instances cloned from a
 * template and a separate row for the local player. After populating, it moves the paddings to the
 * ends. A frame later, it scrolls so the player's row is in view.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using AppServer;

public class LeaderboardPopulator : MonoBehaviour
{
	[SerializeField]
	private ScrollRect m_scroll;

	[SerializeField]
	private LeaderboardEntryPopulator m_entryTemplate;

	[SerializeField]
	private LocalLeaderboardEntryPopulator m_localEntry;

	[SerializeField]
	private GameObject m_topPadding;

	[SerializeField]
	private GameObject m_bottomPadding;

	private List<LeaderboardEntryPopulator> m_entries = new List<LeaderboardEntryPopulator>();

	private int m_playerIndex;

	public void Populate(List<LeaderboardEntry> leaderboardEntries)
	{
		var playerID = App.LoadedPCubedID;
		m_localEntry.Hide();
		m_entryTemplate.Hide();
		int num = 0;
		for (int i = 0; i < leaderboardEntries.Count; i++)
		{
			LeaderboardEntry item = leaderboardEntries[i];
			// Ranks 1 to 3 are skipped and get no row here.
			if (item.rank <= 3)
			{
				continue;
			}
			LeaderboardEntryPopulator leaderboardEntryPopulator = null;
			if (item.id == playerID)
			{
				leaderboardEntryPopulator = m_localEntry;
				m_playerIndex = i;
			}
			else
			{
				// The pool only grows; rows beyond this call's count are hidden below, not
				// destroyed.
				if (m_entries.Count <= num)
				{
					m_entries.Add(Object.Instantiate(m_entryTemplate, m_entryTemplate.transform.parent));
				}
				leaderboardEntryPopulator = m_entries[num];
				num++;
			}
			leaderboardEntryPopulator.Show();
			leaderboardEntryPopulator.transform.SetSiblingIndex(i);
			leaderboardEntryPopulator.Populate(item);
		}
		for (int j = num; j < m_entries.Count; j++)
		{
			m_entries[j].Hide();
		}
		m_topPadding.transform.SetAsFirstSibling();
		m_bottomPadding.transform.SetAsLastSibling();
		StartCoroutine(SnapToPlayer());
	}

	private IEnumerator SnapToPlayer()
	{
		yield return null;
		// m_playerIndex keeps its previous value when the player isn't in the list; e.g. with 20
		// pooled rows, indices above 13 snap to the bottom.
		if (m_playerIndex > m_entries.Count - 7)
		{
			SnapToEnd();
		}
		else
		{
			SnapToIndex(m_playerIndex);
		}
	}

	private void SnapToIndex(int index)
	{
		if (index > 0)
		{
			// E.g. index 10 of 40 children gives 0.25, so the position becomes 0.75, a quarter
			// down from the top; index 0 leaves the scroll untouched.
			float num = (float)index / (float)m_scroll.content.transform.childCount;
			m_scroll.verticalNormalizedPosition = 1f - num;
		}
	}

	private void SnapToEnd()
	{
		m_scroll.verticalNormalizedPosition = 0f;
	}
}

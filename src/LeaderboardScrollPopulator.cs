/*
 * Feeds a scroll populator from a stored entry list; each child shows the entry at its index, so
 * SetList must run before children populate.
 */
using System.Collections.Generic;
using UnityEngine;
using AppServer;

public class LeaderboardScrollPopulator : ScrollRectContentPopulator
{
	private List<LeaderboardEntry> m_entries;

	public void SetList(List<LeaderboardEntry> entries)
	{
		m_entries = entries;
	}

	public override void PopulateChild(GameObject child, int index)
	{
		child.GetComponent<LeaderboardEntryPopulator>().Populate(m_entries[index]);
	}
}

/*
 * Local player's row: fills the row as usual, then refreshes the name through an optional name
 * populator.
 */
using UnityEngine;
using AppServer;

public class LocalLeaderboardEntryPopulator : LeaderboardEntryPopulator
{
	[SerializeField]
	private PVPPlayerNamePopulator m_namePopulator;

	public override void Populate(LeaderboardEntry entry)
	{
		base.Populate(entry);
		if (m_namePopulator != null)
		{
			m_namePopulator.RefreshName();
		}
	}
}

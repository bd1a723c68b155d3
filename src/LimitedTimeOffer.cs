using System;
using System.Globalization;

/// <summary>
/// One limited-time offer as the player meets it: an offer template (LimitedTimeOfferDefinition)
/// that runs for one store product from StartTime to EndTime, with the bundle it offers now. A
/// tracked offer comes from the server's inbox message and keeps its purchases; an untracked one
/// only carries an event's reward so that a chest can show it.
/// </summary>
public class LimitedTimeOffer
{
	private LimitedTimeOfferDefinition m_definition;
	private int m_bundleIndex = -1;

	public string EventID { get; private set; }
	public string ProductID { get; private set; }
	public string GUID { get; private set; }
	public bool IsTracked { get; private set; }
	public DateTime StartTime { get; private set; }
	public DateTime EndTime { get; private set; }
	public LimitedTimeOfferDefinition.EventInfo EventData { get; private set; }

	/// <summary>
	/// The leaderboard of the template that the last leaderboard event asked about falls in, or -1.
	/// </summary>
	public int LeaderboardIndex { get; set; }

	/// <summary>
	/// The bundle offered now, an index into the template's bundles (which follow the store
	/// product's purchasings); -1 when every bundle has been sold.
	/// </summary>
	public int BundleIndex
	{
		get { return m_bundleIndex; }
		set { m_bundleIndex = value; }
	}

	public LimitedTimeOfferDefinition.BundleData BundleData
	{
		get
		{
			if (m_definition == null || m_bundleIndex < 0 || m_bundleIndex >= m_definition.Bundles.Bundles.Count)
			{
				return null;
			}
			return m_definition.Bundles.Bundles[m_bundleIndex];
		}
	}

	/// <summary>
	/// The first bundle in use: the one a first purchase of the offer starts from.
	/// </summary>
	public int BaseBundleIndex
	{
		get { return NextUsedBundle(0); }
	}

	/// <summary>
	/// True when one of the template's leaderboards in use pays rewards by tier.
	/// </summary>
	public bool HasTournamentRewards
	{
		get
		{
			if (m_definition == null)
			{
				return false;
			}
			foreach (var leaderboard in m_definition.Leaderboards)
			{
				if (leaderboard.IsUsed && leaderboard.RewardTiers != null && leaderboard.RewardTiers.Count > 0)
				{
					return true;
				}
			}
			return false;
		}
	}

	public LimitedTimeOffer()
	{
		LeaderboardIndex = -1;
	}

	/// <summary>
	/// A tracked offer of the template for the product, ending at endTime and starting the event's
	/// length in days before; it offers its base bundle.
	/// </summary>
	public LimitedTimeOffer Load(LimitedTimeOfferDefinition definition, string guid, string productID, DateTime endTime)
	{
		m_definition = definition;
		EventID = definition.EventID;
		EventData = definition.EventData;
		GUID = guid;
		ProductID = productID;
		IsTracked = true;
		EndTime = endTime;
		StartTime = endTime.AddDays(-definition.EventData.EventLength);
		m_bundleIndex = BaseBundleIndex;
		return this;
	}

	/// <summary>
	/// An untracked offer that only names the event and its reward.
	/// </summary>
	public LimitedTimeOffer LoadForRewardUntracked(string eventID, LimitedTimeOfferDefinition.EventInfo eventData)
	{
		EventID = eventID;
		EventData = eventData;
		GUID = string.Empty;
		IsTracked = false;
		return this;
	}

	/// <summary>
	/// Running at that time: tracked, started, and not yet ended.
	/// </summary>
	public bool IsActive(DateTime time)
	{
		return IsTracked && time >= StartTime && time < EndTime;
	}

	/// <summary>
	/// The template's leaderboards split the offer's time evenly; the one whose part holds time
	/// (an event ending on a boundary belongs to the part before it), or -1 when time is outside
	/// the offer or that leaderboard is not in use.
	/// </summary>
	public int GetLeaderboardIndex(DateTime time)
	{
		if (m_definition == null || m_definition.Leaderboards.Count == 0 || time <= StartTime || time > EndTime)
		{
			return -1;
		}
		double part = (EndTime - StartTime).TotalSeconds / m_definition.Leaderboards.Count;
		int index = (int)Math.Ceiling((time - StartTime).TotalSeconds / part) - 1;
		index = Math.Min(Math.Max(index, 0), m_definition.Leaderboards.Count - 1);
		return m_definition.Leaderboards[index].IsUsed ? index : -1;
	}

	/// <summary>
	/// The FOMO store overrides of the event's day at that time: the first day, the last, the one
	/// before the last, or a day in the middle.
	/// </summary>
	public LimitedTimeOfferDefinition.FomoData GetFomoData(DateTime time)
	{
		int day = (int)(time - StartTime).TotalDays;
		int length = EventData.EventLength;
		if (day >= length - 1)
		{
			return m_definition.LastDayFomo;
		}
		if (day == length - 2)
		{
			return m_definition.SecondToLastDayFomo;
		}
		if (day == 0)
		{
			return m_definition.StartDayFomo;
		}
		return m_definition.MiddleDayFomo;
	}

	/// <summary>
	/// Moves on after the bundle at index is bought, as the template's repeat type says: Repeat
	/// offers the same bundle again, Ladder climbs to the next one and stays on the last, Once
	/// climbs and sells out after the last, LadderReset climbs and starts again from the base.
	/// </summary>
	public void MarkBundlePurchased(int index)
	{
		if (m_definition == null)
		{
			return;
		}
		int next = NextUsedBundle(index + 1);
		switch (m_definition.Bundles.RepeatType)
		{
			case LimitedTimeOfferDefinition.BundleRepeatType.Repeat:
				break;
			case LimitedTimeOfferDefinition.BundleRepeatType.Ladder:
				if (next >= 0)
				{
					m_bundleIndex = next;
				}
				break;
			case LimitedTimeOfferDefinition.BundleRepeatType.Once:
				m_bundleIndex = next;
				break;
			case LimitedTimeOfferDefinition.BundleRepeatType.LadderReset:
				m_bundleIndex = next >= 0 ? next : BaseBundleIndex;
				break;
		}
	}

	private int NextUsedBundle(int from)
	{
		if (m_definition == null)
		{
			return -1;
		}
		for (int i = Math.Max(from, 0); i < m_definition.Bundles.Bundles.Count; i++)
		{
			if (m_definition.Bundles.Bundles[i].IsUsed)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// The name the call-to-action analytics know an offer's bundle by.
	/// </summary>
	public static string GetCTAEventImpressionName(string eventID, string bundleName)
	{
		if (string.IsNullOrEmpty(bundleName))
		{
			return eventID;
		}
		return eventID + "_" + bundleName;
	}

	/// <summary>
	/// The funnel version an event's tracking is sent under: its start date as yyMMdd, so that each
	/// run of an event counts apart.
	/// </summary>
	public static int GetTrackingFunnelVersionOverride(DateTime startTime)
	{
		return int.Parse(startTime.ToString("yyMMdd", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
	}
}

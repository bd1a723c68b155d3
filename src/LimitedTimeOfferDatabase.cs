/*
 * Stores limited-time event offers, with separate resource paths for event and non-event data.
 * Each LimitedTimeOfferDefinition bundles event info, a bundle collection, leaderboard reward
 * tiers and four FOMO card picks. Each pick has a popup frequency for the start, middle,
 * second-to-last and last day. Default builds a definition with every nested object allocated.
 * Load deep-copies another definition field by field, so that later edits to the copy leave the
 * template alone. AddAllDefinitions merges one database's list into another.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "LimitedTimeOfferDatabase", menuName = "DKC/Database/LimitedTimeOfferDatabase")]
public class LimitedTimeOfferDatabase : SerializableDatabase<LimitedTimeOfferDefinition>
{
	public const string	ResourcesDataFileForEvents = "Data/LimitedTimeOfferDatabase";
	public const string ResourcesDataFileForNonEvents = "Data/LimitedTimeNonEventOfferDatabase";

	/// <summary>
	/// Appends without checking for an existing ID, so duplicate IDs can end up in the list.
	/// </summary>
	public void AddDefinition(LimitedTimeOfferDefinition def)
	{
		m_definitions.Add(def);
	}

	/// <summary>
	/// Adds the source database's definition objects themselves rather than copies, so later edits
	/// to a definition show through in both databases.
	/// </summary>
	public void AddAllDefinitions(LimitedTimeOfferDatabase database)
	{
		m_definitions.AddRange(database.m_definitions);
	}
}

[Serializable]
public class LimitedTimeOfferDefinition : DatabaseDefinition
{
	/// <summary>
	/// Monster, Trap and SpellCard take the separate bit values 1, 2 and 4. All is 0 and Random is
	/// 100, which sit outside that bit pattern.
	/// </summary>
	public enum LimitedTimeOfferType
	{
		Monster = 1,
		Trap = 2,
		SpellCard = 4,
		All = 0,
		Random = 100,
	}

	public enum BundleRepeatType
	{
		Repeat,
		Ladder,
		Once,
		LadderReset,
	}

	public enum FomoOverrideType
	{
		Normal,
		AutoOverride,
		ManualOverride,
	}

	/// <summary>
	/// The event's version range plus its reward and display IDs; Load copies every one of these
	/// fields.
	/// </summary>
	[Serializable]
	public class EventInfo
	{
		public int								EventLength;
	
		public Versions							VersionMin;
		public Versions							VersionMax;

		public LimitedTimeOfferType				RewardType;
		public string							RewardID;
		public string							EventHeaderKey;
		public string							PopupID;
		public string							StoreSectionID;
		public string							IconID;
	}

	[Serializable]
	public class BundleCollection
	{
		/// <summary>
		/// The repeat mode for the whole bundle list, copied by Load along with each bundle.
		/// </summary>
		public BundleRepeatType					RepeatType;
		public List<BundleData>					Bundles;
	}

	[Serializable]
	public class BundleData
	{
		public bool								IsUsed;
		public string							ChestID;
		public string							BundleHeaderKey;
		public string							PopupID;
		public string							StoreSectionID;
		public string							IconID;
	}

	[Serializable]
	public class LeaderboardData
	{
		public bool								IsUsed;
		public List<RewardTierData>				RewardTiers;
	}

	[Serializable]
	public class RewardTierData
	{
		/// <summary>
		/// Each tier is copied by Load as a pair of values.
		/// </summary>
		public int								TopEmployeeTier;
		public bool								HasEventCard;
	}

	[SerializeField]
	private		string							m_eventID;

	[SerializeField]
	private		EventInfo						m_eventData;
	
	[SerializeField]
	private		BundleCollection				m_bundles;

	[SerializeField]
	private		List<LeaderboardData>			m_leaderboards;

	/// <summary>
	/// Field initializers set the values a plain constructor gives, and Default sets the same ones
	/// again. The one exception is the middle-day frequency: Default sets it to Never, while a
	/// plain constructor leaves it at the enum's zero value.
	/// </summary>
	[SerializeField]
	private PopupDisplayFrequency				m_startDayFrequency = PopupDisplayFrequency.FirstEventSession;
	/// <summary>
	/// Holds the card type and ID for each rarity for one day. The constructor sets only
	/// OverrideType, so the card IDs start out null.
	/// </summary>
	[Serializable]
	public class FomoData
	{
		public FomoOverrideType		OverrideType;

		public LimitedTimeOfferType CommonCardType;
		public string				CommonCardID;

		public LimitedTimeOfferType RareCardType;
		public string				RareCardID;

		public LimitedTimeOfferType EpicCardType;
		public string				EpicCardID;

		public FomoData(FomoOverrideType OverrideType)
		{
			this.OverrideType = OverrideType;
		}
	}

	/// <summary>
	/// Every day's FomoData starts as Normal except the last day, which starts as AutoOverride;
	/// Default repeats this choice.
	/// </summary>
	[SerializeField]
	private		FomoData					m_startDayFomo = new FomoData(FomoOverrideType.Normal);
	[SerializeField]
	private		FomoData					m_middleDayFomo = new FomoData(FomoOverrideType.Normal);
	[SerializeField]
	private		PopupDisplayFrequency		m_middleDayFrequencys;

	[SerializeField]
	private PopupDisplayFrequency			m_secondToLastDayFrequency = PopupDisplayFrequency.FirstEventSession;
	[SerializeField]
	private FomoData						m_secondToLastDayFomo = new FomoData(FomoOverrideType.Normal);

	[SerializeField]
	private FomoData						m_lastDayFomo = new FomoData(FomoOverrideType.AutoOverride);
	[SerializeField]
	private		PopupDisplayFrequency		m_lastDayFrequency = PopupDisplayFrequency.EverySession;

	/// <summary>
	/// ID and EventID read the same field, so setting EventID also changes the key that ID returns.
	/// </summary>
	public override string		ID
	{
		get { return m_eventID; }
	}

	public string				EventID
	{
		get { return m_eventID; }
		set { m_eventID = value; }
	}

	public EventInfo			EventData
	{
		get { return m_eventData; }
		set { m_eventData = value; }
	}

	public BundleCollection		Bundles
	{
		get { return m_bundles; }
		set { m_bundles = value; }
	}

	public List<LeaderboardData>		Leaderboards
	{
		get { return m_leaderboards; }
		set { m_leaderboards = value; }
	}

	public PopupDisplayFrequency StartDayFrequency
	{
		get { return m_startDayFrequency; }
		set { m_startDayFrequency = value; }
	}

	public FomoData StartDayFomo
	{
		get { return m_startDayFomo; }
		set { m_startDayFomo = value; }
	}

	public PopupDisplayFrequency MiddleDayFrequencys
	{
		get { return m_middleDayFrequencys; }
		set { m_middleDayFrequencys = value; }
	}

	public FomoData MiddleDayFomo
	{
		get { return m_middleDayFomo; }
		set { m_middleDayFomo = value; }
	}


	public PopupDisplayFrequency SecondToLastDayFrequency
	{
		get { return m_secondToLastDayFrequency; }
		set { m_secondToLastDayFrequency = value; }
	}

	public FomoData SecondToLastDayFomo
	{
		get { return m_secondToLastDayFomo; }
		set { m_secondToLastDayFomo = value; }
	}

	public PopupDisplayFrequency LastDayFrequency
	{
		get { return m_lastDayFrequency; }
		set { m_lastDayFrequency = value; }
	}

	public FomoData LastDayFomo
	{
		get { return m_lastDayFomo; }
		set { m_lastDayFomo = value; }
	}

	/// <summary>
	/// Allocates every nested object, including empty bundle and leaderboard lists, so callers can
	/// read Bundles.Bundles and Leaderboards without null checks.
	/// </summary>
	public static LimitedTimeOfferDefinition	Default()
	{
		LimitedTimeOfferDefinition def = new LimitedTimeOfferDefinition();
		def.m_eventID = string.Empty;
		def.m_eventData = new EventInfo();
		def.m_bundles = new BundleCollection() { Bundles = new List<BundleData>() };
		def.m_leaderboards = new List<LeaderboardData>();

		def.m_startDayFrequency	= PopupDisplayFrequency.FirstEventSession;
		def.m_startDayFomo = new FomoData(FomoOverrideType.Normal);

		def.m_middleDayFrequencys = PopupDisplayFrequency.Never;
		def.m_middleDayFomo = new FomoData(FomoOverrideType.Normal);

		def.m_secondToLastDayFrequency = PopupDisplayFrequency.FirstEventSession;
		def.m_secondToLastDayFomo = new FomoData(FomoOverrideType.Normal);

		def.m_lastDayFrequency = PopupDisplayFrequency.EverySession;
		def.m_lastDayFomo = new FomoData(FomoOverrideType.AutoOverride);

		return def;
	}

	/// <summary>
	/// Copies template into this instance. The template must have non-null EventData, Bundles with
	/// a non-null list, Leaderboards whose entries have non-null RewardTiers, and all four
	/// FomoData, or a NullReferenceException is thrown partway through.
	/// </summary>
	public void		Load(LimitedTimeOfferDefinition template)
	{
		// The copy keeps the template's event ID, so both definitions report the same ID.
		m_eventID = template.EventID;

		m_startDayFrequency = template.StartDayFrequency;
		m_middleDayFrequencys = template.MiddleDayFrequencys;
		m_secondToLastDayFrequency = template.SecondToLastDayFrequency;
		m_lastDayFrequency = template.LastDayFrequency;

		// Event Info
		m_eventData = new EventInfo();
		// A fresh EventInfo replaces the current one rather than being written into it, so an
		// EventInfo a caller got earlier from this definition keeps its old values.
		m_eventData.EventLength = template.m_eventData.EventLength;

		m_eventData.RewardID = template.m_eventData.RewardID;
		m_eventData.RewardType = template.m_eventData.RewardType;

		m_eventData.VersionMax = template.m_eventData.VersionMax;
		m_eventData.VersionMin = template.m_eventData.VersionMin;

		m_eventData.IconID = template.m_eventData.IconID;
		m_eventData.PopupID = template.m_eventData.PopupID;
		m_eventData.StoreSectionID = template.m_eventData.StoreSectionID;
		m_eventData.EventHeaderKey = template.m_eventData.EventHeaderKey;

		// Bundles
		m_bundles = new BundleCollection();
		m_bundles.RepeatType = template.Bundles.RepeatType;
		m_bundles.Bundles = new List<BundleData>();

		// Builds each BundleData anew, so the new list shares no element with the template. An
		// empty template list gives an empty list here.
		for(int i = 0; i < template.Bundles.Bundles.Count; ++i)
		{
			BundleData bundle = new BundleData();
			bundle.BundleHeaderKey = template.Bundles.Bundles[i].BundleHeaderKey;
			bundle.ChestID = template.Bundles.Bundles[i].ChestID;
			bundle.IsUsed = template.Bundles.Bundles[i].IsUsed;

			bundle.BundleHeaderKey = template.Bundles.Bundles[i].BundleHeaderKey;
			bundle.PopupID = template.Bundles.Bundles[i].PopupID;
			bundle.IconID = template.Bundles.Bundles[i].IconID;
			bundle.StoreSectionID = template.Bundles.Bundles[i].StoreSectionID;

			m_bundles.Bundles.Add(bundle);
		}

		// Leaderboards
		m_leaderboards = new List<LeaderboardData>();
		// Leaderboards are copied two levels deep, rebuilding both the entries and each entry's
		// reward tiers.
		for(int i = 0; i < template.Leaderboards.Count; ++i)
		{
			LeaderboardData lb = new LeaderboardData();
			lb.IsUsed		= template.Leaderboards[i].IsUsed;
			lb.RewardTiers	= new List<RewardTierData>();

			for(int j = 0; j < template.Leaderboards[i].RewardTiers.Count; ++j)
			{
				RewardTierData tier = new RewardTierData();
				tier.HasEventCard = template.Leaderboards[i].RewardTiers[j].HasEventCard;
				tier.TopEmployeeTier = template.Leaderboards[i].RewardTiers[j].TopEmployeeTier;
				lb.RewardTiers.Add(tier);
			}

			m_leaderboards.Add(lb);
		}

		// Fomo
		m_startDayFomo = CopyFomo(template.m_startDayFomo);
		m_middleDayFomo = CopyFomo(template.m_middleDayFomo);
		m_secondToLastDayFomo = CopyFomo(template.m_secondToLastDayFomo);
		m_lastDayFomo = CopyFomo(template.m_lastDayFomo);
	}

	/// <summary>
	/// Used once for each of the four days. Passes the override type through the constructor, then
	/// copies the three rarity type and ID pairs. A null template throws.
	/// </summary>
	private FomoData			CopyFomo(FomoData template)
	{
		FomoData fomo = new FomoData(template.OverrideType);
		fomo.CommonCardID = template.CommonCardID;
		fomo.CommonCardType = template.CommonCardType;
		fomo.EpicCardID = template.EpicCardID;
		fomo.EpicCardType = template.EpicCardType;
		fomo.RareCardID = template.RareCardID;
		fomo.RareCardType = template.RareCardType;

		return fomo;
	}
}

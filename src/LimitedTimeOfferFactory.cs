using System;
using System.Collections.Generic;

/// <summary>
/// Builds what the limited-time offers hand to the rest of the game: the offers themselves, the
/// rewards of their leaderboards and the cards they put into the FOMO store.
/// </summary>
public static class LimitedTimeOfferFactory
{
	/// <summary>
	/// The event card an offer's leaderboard gives, and the tiers that win it.
	/// </summary>
	public class LeaderboardReward
	{
		public string EventID;
		public LimitedTimeOfferDefinition.LimitedTimeOfferType RewardType;
		public string RewardID;
		public List<LimitedTimeOfferDefinition.RewardTierData> RewardTierData;
	}

	/// <summary>
	/// A collectable an offer puts into the FOMO store's slot of its rarity.
	/// </summary>
	public class FomoRewardOverride
	{
		public LimitedTimeOffer Offer;
		public ICollectable Collectable;
	}

	public class FomoRewardOverrides
	{
		public FomoRewardOverride[] Overrides;
	}

	/// <summary>
	/// A tracked offer of the template, or null when the template is not for this release.
	/// </summary>
	public static LimitedTimeOffer CreateOffer(LimitedTimeOfferDefinition definition, string guid, string productID, DateTime endTime)
	{
		if (!IsForThisVersion(definition.EventData))
		{
			return null;
		}
		return new LimitedTimeOffer().Load(definition, guid, productID, endTime);
	}

	/// <summary>
	/// The running release lies between the event's VersionMin and VersionMax (Any leaves an end
	/// open).
	/// </summary>
	public static bool IsForThisVersion(LimitedTimeOfferDefinition.EventInfo eventData)
	{
		var application = MelriLor.Core.SingletonBehaviour<MelriLor.Core.Application>.Instance;
		if (eventData.VersionMin != Versions.Any && application.CompareApplicationVersion(VersionNumber(eventData.VersionMin)) < 0)
		{
			return false;
		}
		if (eventData.VersionMax != Versions.Any && application.CompareApplicationVersion(VersionNumber(eventData.VersionMax)) > 0)
		{
			return false;
		}
		return true;
	}

	private static string VersionNumber(Versions version)
	{
		return version.ToString().Substring(1).Replace('_', '.');
	}

	/// <summary>
	/// The reward of the template's leaderboard at index, or null when there is no such leaderboard
	/// or it is not in use.
	/// </summary>
	public static LeaderboardReward CreateLeaderboardReward(LimitedTimeOfferDefinition definition, int index)
	{
		if (index < 0 || index >= definition.Leaderboards.Count || !definition.Leaderboards[index].IsUsed)
		{
			return null;
		}
		return new LeaderboardReward
		{
			EventID = definition.EventID,
			RewardType = definition.EventData.RewardType,
			RewardID = definition.EventData.RewardID,
			RewardTierData = definition.Leaderboards[index].RewardTiers,
		};
	}

	/// <summary>
	/// The cards the offer puts into the FOMO store on the event's day at that time: none on a
	/// Normal day, the event's own reward on an AutoOverride day, and the common, rare and epic cards
	/// it names on a ManualOverride day. Null when there are none.
	/// </summary>
	public static FomoRewardOverrides CreateFomoRewardOverrides(LimitedTimeOffer offer, DateTime time)
	{
		LimitedTimeOfferDefinition.FomoData fomo = offer.GetFomoData(time);
		var overrides = new List<FomoRewardOverride>();
		switch (fomo.OverrideType)
		{
			case LimitedTimeOfferDefinition.FomoOverrideType.AutoOverride:
				AddOverride(overrides, offer, offer.EventData.RewardType, offer.EventData.RewardID);
				break;
			case LimitedTimeOfferDefinition.FomoOverrideType.ManualOverride:
				AddOverride(overrides, offer, fomo.CommonCardType, fomo.CommonCardID);
				AddOverride(overrides, offer, fomo.RareCardType, fomo.RareCardID);
				AddOverride(overrides, offer, fomo.EpicCardType, fomo.EpicCardID);
				break;
		}
		if (overrides.Count == 0)
		{
			return null;
		}
		return new FomoRewardOverrides { Overrides = overrides.ToArray() };
	}

	private static void AddOverride(List<FomoRewardOverride> overrides, LimitedTimeOffer offer, LimitedTimeOfferDefinition.LimitedTimeOfferType type, string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return;
		}
		ICollectable collectable = FindCollectable(type, id);
		if (collectable != null)
		{
			overrides.Add(new FomoRewardOverride { Offer = offer, Collectable = collectable });
		}
	}

	/// <summary>
	/// The monster, trap or spell card with that id, through its own manager; null for another type
	/// or an unknown id.
	/// </summary>
	private static ICollectable FindCollectable(LimitedTimeOfferDefinition.LimitedTimeOfferType type, string id)
	{
		switch (type)
		{
			case LimitedTimeOfferDefinition.LimitedTimeOfferType.Monster:
				return ManagerCollection.Get<CharacterManager>().GetCollectableById(id);
			case LimitedTimeOfferDefinition.LimitedTimeOfferType.Trap:
				return ManagerCollection.Get<TrapManager>().GetCollectableById(id);
			case LimitedTimeOfferDefinition.LimitedTimeOfferType.SpellCard:
				return ManagerCollection.Get<SpellCardManager>().GetCollectableById(id);
		}
		DKCLog.Error("Unknown Type for LTO Offer {0}", type.ToString());
		return null;
	}
}

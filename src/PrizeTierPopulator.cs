/*
 * Fills one prize tier row: tier name and rank range, the final reward chest's icon and rarity
 * displays, and the daily reward's currency amounts. It also shows an event card collectable when
 * the event data offers one for this tier. That collectable is resolved from the event reward's
 * type and kept, with the final reward, for OnChestPressed, which opens the chest info popup.
 * ShowSpinner and Populate switch between the loading and filled states.
 */
using System.Collections.Generic;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PrizeTierPopulator : MonoBehaviour
{
	[SerializeField]
	private LocaliseText m_tierNameText;

	[SerializeField]
	private Text m_tierText;

	[SerializeField]
	private Image m_tierIcon;

	[SerializeField]
	private GameObject m_spinner;

	[SerializeField]
	private GameObject m_populatedState;

	[SerializeField]
	[FormerlySerializedAs("m_currentTierFlag")]
	private GameObject m_currentTierImage;

	[SerializeField]
	private bool m_useSmallTierImage;

	[SerializeField]
	private CollectablePopulator m_collectablePopulator;

	[SerializeField]
	private MonsterChestRarity[] m_rarities;

	[SerializeField]
	private GameObject m_dailyRewardContainer;

	[SerializeField]
	private Text m_softCurrenctText;

	[SerializeField]
	private GameObject m_softCurrenctContainer;

	[SerializeField]
	private Text m_premCurrenctText;

	[SerializeField]
	private GameObject m_premCurrenctContainer;

	[SerializeField]
	private Text m_keysCurrenctText;

	[SerializeField]
	private GameObject m_keysCurrenctContainer;

	[SerializeField]
	private Text m_poisonCurrenctText;

	[SerializeField]
	private GameObject m_poisonCurrenctContainer;

	private LeaderboardTier m_tier;

	private ICollectable m_collectable;

	private LeaderboardDailyReward m_finalReward;

	public virtual void Populate(LeaderboardTier tier, LeaderboardDailyReward finalReward, List<LimitedTimeOfferFactory.LeaderboardReward> eventData, LeaderboardDailyReward dailyReward)
	{
		// A null tier returns before touching any view, so the row keeps whatever it showed
		// before, including a spinner.
		if (tier == null)
		{
			return;
		}
		m_tier = tier;
		m_finalReward = finalReward;
		if (m_spinner != null)
		{
			m_spinner.SetActive(value: false);
		}
		if (m_populatedState != null)
		{
			m_populatedState.SetActive(value: true);
		}
		if (m_tierNameText != null)
		{
			// The tier number is passed as the parameter of the tournament tier string before
			// relocalising.
			m_tierNameText.Parameters = new object[1] { m_tier.Tier };
			m_tierNameText.SetKey(LocalisationStrings.TournamentTier);
			m_tierNameText.OnLocalise();
		}
		if (m_tierText != null)
		{
			LeaderboardEntryPopulator.PopulateTierText(tier, m_tierText, showTierName: false);
		}
		// One ChestManager serves the icon, rarity and daily reward lookups.
		ChestManager chestManager = ManagerCollection.Get<ChestManager>();
		Chest chest = chestManager.MakeChest(finalReward.ChestID);
		// The icon stays as it was when the chest can't be made or no icon is assigned;
		// m_useSmallTierImage picks the small or closed sprite.
		if (m_tierIcon != null && chest != null)
		{
			m_tierIcon.Show();
			if (m_useSmallTierImage)
			{
				m_tierIcon.sprite = chestManager.Visuals.GetSmallSpriteForChestType(chest.Definition.Type);
			}
			else
			{
				m_tierIcon.sprite = chestManager.Visuals.GetClosedSpriteForChestType(chest.Definition.Type);
			}
		}
		int num;
		if (chest != null)
		{
			// Rarity displays are set up from the chest definition, or hidden when there is no
			// chest.
			for (num = 0; num < m_rarities.Length; num++)
			{
				m_rarities[num].Initialise(chest.Definition);
			}
		}
		else
		{
			for (int i = 0; i < m_rarities.Length; i++)
			{
				m_rarities[i].Hide();
			}
		}
		LimitedTimeOfferFactory.LeaderboardReward leaderboardReward = null;
		// Finds an event reward that lists this tier with an event card; the break only leaves the
		// inner loop, so the last matching reward in eventData is used.
		for (int j = 0; j < eventData.Count; j++)
		{
			LimitedTimeOfferFactory.LeaderboardReward leaderboardReward2 = eventData[j];
			for (int k = 0; k < leaderboardReward2.RewardTierData.Count; k++)
			{
				LimitedTimeOfferDefinition.RewardTierData rewardTierData = leaderboardReward2.RewardTierData[k];
				if (rewardTierData.TopEmployeeTier == m_tier.Tier && rewardTierData.HasEventCard)
				{
					leaderboardReward = leaderboardReward2;
					break;
				}
			}
		}
		// Each currency container is shown only when its minimum amount is positive, though every
		// text is still set.
		m_dailyRewardContainer.SetActive(dailyReward != null);
		if (dailyReward != null)
		{
			ChestDefinition chestDefinition = chestManager.GetChestDefinition(dailyReward.ChestID);
			RewardDefinition rewardDefinition = ManagerCollection.Get<RewardManager>().FindReward(chestDefinition.RewardID);
			m_softCurrenctContainer.gameObject.SetActive(rewardDefinition.SoftCurrencyMin > 0.0);
			m_softCurrenctText.SetText(rewardDefinition.SoftCurrencyMin.CurrencyToString(2, true, false));
			m_premCurrenctContainer.gameObject.SetActive(rewardDefinition.PremiumCurrencyMin > 0);
			m_premCurrenctText.SetText(rewardDefinition.PremiumCurrencyMin.CurrencyToString(0, true, false));
			m_keysCurrenctContainer.gameObject.SetActive(rewardDefinition.RaidKeysCurrencyMin > 0);
			m_keysCurrenctText.SetText(rewardDefinition.RaidKeysCurrencyMin.CurrencyToString(0, true, false));
			m_poisonCurrenctContainer.gameObject.SetActive(rewardDefinition.PoisonCurrencyMin > 0);
			m_poisonCurrenctText.SetText(rewardDefinition.PoisonCurrencyMin.CurrencyToString(0, true, false));
		}
		// For each known reward type, the collectable is looked up by reward ID. It is then
		// checked against the final chest's reward definition for an event option with that ID and
		// rarity.
		ICollectable collectable = null;
		if (leaderboardReward != null)
		{
			string rewardID = leaderboardReward.RewardID;
			RewardDefinition rewardDefinition2 = null;
			RewardDefinition.CharacterRewardOption characterRewardOption = null;
			switch (leaderboardReward.RewardType)
			{
			case LimitedTimeOfferDefinition.LimitedTimeOfferType.Monster:
				collectable = ManagerCollection.Get<CharacterManager>().GetCollectableById(rewardID);
				rewardDefinition2 = ManagerCollection.Get<RewardManager>().FindReward(chest.Definition.RewardID);
				characterRewardOption = rewardDefinition2.GetEventCharacterRewardOption(rewardID, collectable.Rarity);
				// A missing option or a negative duplicate bound drops the collectable, so no card
				// is shown.
				if (characterRewardOption == null || characterRewardOption.MinDuplicates < 0 || characterRewardOption.MaxDuplicates < 0)
				{
					collectable = null;
				}
				break;
			case LimitedTimeOfferDefinition.LimitedTimeOfferType.Trap:
				collectable = ManagerCollection.Get<TrapManager>().GetCollectableById(rewardID);
				rewardDefinition2 = ManagerCollection.Get<RewardManager>().FindReward(chest.Definition.RewardID);
				characterRewardOption = rewardDefinition2.GetEventCharacterRewardOption(rewardID, collectable.Rarity);
				if (characterRewardOption == null || characterRewardOption.MinDuplicates < 0 || characterRewardOption.MaxDuplicates < 0)
				{
					collectable = null;
				}
				break;
			case LimitedTimeOfferDefinition.LimitedTimeOfferType.SpellCard:
				collectable = ManagerCollection.Get<SpellCardManager>().GetCollectableById(rewardID);
				rewardDefinition2 = ManagerCollection.Get<RewardManager>().FindReward(chest.Definition.RewardID);
				characterRewardOption = rewardDefinition2.GetEventCharacterRewardOption(rewardID, collectable.Rarity);
				if (characterRewardOption == null || characterRewardOption.MinDuplicates < 0 || characterRewardOption.MaxDuplicates < 0)
				{
					collectable = null;
				}
				break;
			// Other reward types are logged and leave no collectable.
			default:
				DKCLog.Error("Unknown Type for LTO Offer {0}", leaderboardReward.RewardType.ToString());
				break;
			}
		}
		// Stored so OnChestPressed can pass the same collectable, possibly null, to the info
		// popup.
		m_collectable = collectable;
		if (m_collectable == null)
		{
			m_collectablePopulator.SetVisible(val: false);
			return;
		}
		m_collectablePopulator.SetVisible(val: true);
		m_collectablePopulator.Populate(m_collectable);
	}

	public void SetCurrentTier(bool value)
	{
		// Toggles the marker for the player's current tier, which is set separately from Populate.
		m_currentTierImage.SetActive(value);
	}

	public void ShowSpinner()
	{
		if (m_spinner != null)
		{
			m_spinner.SetActive(value: true);
		}
		if (m_populatedState != null)
		{
			m_populatedState.SetActive(value: false);
		}
	}

	public void OnChestPressed()
	{
		// Rebuilds the chest from the stored final reward rather than keeping the one made in
		// Populate.
		string chestID = m_finalReward.ChestID;
		Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(chestID);
		ChestInfoPopup.ShowPopup(this, chest, ChestInfoDisplayType.InfoOnly, null, m_collectable);
	}
}

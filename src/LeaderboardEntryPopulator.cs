/*
 * Fills one leaderboard row from a server entry: rank, name, points, tier, reward chest flag,
 * career-best marker, subscriber crown and a power level emblem. Most view references are
 * null-checked and skipped when unassigned. ShowSpinner and Populate toggle between a loading
 * state and the filled state. PopulateTierText is static and formats a tier's rank range for other
 * tier displays too.
 */
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;
using AppServer;

public class LeaderboardEntryPopulator : MonoBehaviour
{
	[SerializeField]
	private Text m_rankText;

	[SerializeField]
	private Text m_nameText;

	[SerializeField]
	private Image m_powerLevel;

	[SerializeField]
	private Text m_pointsText;

	[SerializeField]
	private Image m_pointsImage;

	[SerializeField]
	private Text m_tierText;

	[SerializeField]
	private Image m_tierFlag;

	[SerializeField]
	private GameObject m_careerBest;

	[SerializeField]
	private GameObject m_spinner;

	[SerializeField]
	private GameObject m_populatedState;

	[SerializeField]
	private GameObject m_raidCrown;

	[SerializeField]
	private Sprite[] m_powerLevelEmblems;

	private const int PointsFontSize = 20;

	public virtual void Populate(LeaderboardEntry entry)
	{
		if (m_spinner != null)
		{
			m_spinner.SetActive(value: false);
		}
		if (m_populatedState != null)
		{
			m_populatedState.SetActive(value: true);
		}
		// A null entry or a rank below 1 is treated as unranked: rank, points and markers are
		// hidden and the tier shows the no-rank text.
		if (entry == null || entry.rank < 1)
		{
			if (m_rankText != null)
			{
				m_rankText.Hide();
			}
			if (m_pointsText != null)
			{
				m_pointsText.Hide();
			}
			if (m_pointsImage != null)
			{
				m_pointsImage.Hide();
			}
			if (m_tierText != null)
			{
				m_tierText.SetLocalisedText("PVP_HUB_NORANK");
			}
			if (m_careerBest != null)
			{
				m_careerBest.Hide();
			}
			m_raidCrown.Hide();
		}
		else
		{
			if (m_rankText != null)
			{
				m_rankText.Show();
				m_rankText.SetText($"#{entry.rank:N0}");
			}
			if (m_pointsText != null)
			{
				m_pointsText.Show();
				// E.g. a score of 12345 becomes 12,345 followed by the short points label in size
				// 20 text, with grouping set by the current culture.
				m_pointsText.SetText($"{entry.score.ToString("N0")} <size={20}>{Singleton<Localisation>.Instance.Translate("PVP_POINT_SHORT")}</size>");
			}
			if (m_pointsImage != null)
			{
				m_pointsImage.Show();
			}
			if (m_tierText != null)
			{
				LeaderboardTier tierFromServerLeaderboardEntry = LeaderboardEventManagerUtilities.GetTierFromServerLeaderboardEntry(entry);
				PopulateTierText(tierFromServerLeaderboardEntry, m_tierText, showTierName: true);
			}
			if (m_tierFlag != null)
			{
				LeaderboardDailyReward finalRewardFromLeaderboardEntry = LeaderboardEventManagerUtilities.GetFinalRewardFromLeaderboardEntry(entry);
				string chestID = finalRewardFromLeaderboardEntry?.ChestID;
				Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(chestID);
				m_tierFlag.sprite = ManagerCollection.Get<ChestManager>().Visuals.GetSmallSpriteForChestType(chest.Definition.Type);
			}
			if (m_careerBest != null)
			{
				// Smaller numbers are better ranks, so the marker shows only when this rank is
				// strictly better than the previous career best.
				bool value = entry.rank < ManagerCollection.Get<LeaderboardEventManager>().PreviousCareerBestRank;
				m_careerBest.SetVisible(value);
			}
			m_raidCrown.SetVisible(entry.IsSubscriber);
		}
		if (m_nameText != null)
		{
			// The name is set even for unranked entries; a missing alias falls back to the
			// anonymous label.
			if (entry == null || string.IsNullOrEmpty(entry.alias))
			{
				m_nameText.SetText(Singleton<Localisation>.Instance.Translate("PVP_ANONYMOUS"));
			}
			else
			{
				m_nameText.SetText(entry.alias.ToUpper());
			}
		}
		if (m_powerLevel != null)
		{
			int num = 0;
			// Local scores use the player's current level and others use the level on the entry,
			// with 0 when neither is available.
			if (entry != null && entry.IsLocalScore)
			{
				num = ManagerCollection.Get<PlayerLevel>().DetermineLevel();
			}
			else if (entry != null && entry.u != null)
			{
				num = entry.u.level;
			}
			// Levels are 1-based and emblems 0-based; the clamp maps 0 or less to the first emblem
			// and levels past the array to the last, e.g. level 1 gives index 0.
			num--;
			m_powerLevel.sprite = m_powerLevelEmblems[Mathf.Clamp(num, 0, m_powerLevelEmblems.Length - 1)];
		}
	}

	public static void PopulateTierText(LeaderboardTier tier, Text textField, bool showTierName)
	{
		if (tier != null)
		{
			string value = Singleton<Localisation>.Instance.TranslateWithParameter(LocalisationStrings.TournamentTier, tier.Tier);
			// The bottom tier has no upper bound and shows as "#min+"; other tiers show a min to
			// max range, with or without the tier name.
			if (tier.IsBottomTier)
			{
				long minRank = tier.MinRank;
				if (showTierName)
				{
					textField.SetText(value + "#{0}+", minRank.ToStringStandard());
				}
				else
				{
					textField.SetText("#{0}+", minRank.ToStringStandard());
				}
				return;
			}
			long minRank2 = tier.MinRank;
			long maxRank = tier.MaxRank;
			if (showTierName)
			{
				textField.SetLocalisedText("PVP_TIER_DESCRIPTION_ALT", value, minRank2.ToStringStandard(), maxRank.ToStringStandard());
			}
			else
			{
				textField.SetLocalisedText("PVP_TIER_DESCRIPTION", 0, minRank2.ToStringStandard(), maxRank.ToStringStandard());
			}
		}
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
}

/*
 * Fills a chest-opening reward summary panel from a list of PendingReward values and plays one
 * sound for the whole batch. Both entry points follow the same pattern. First they hide the
 * currency containers. Then they walk the rewards: each card reward, up to a cap, clones a
 * template into a grid, and each currency reward writes its amount into the matching text. Last
 * they show only the sections that received content. InitialiseFromClaimAll fills the m_cs*
 * widgets and a monthly card payout block, while Initialise fills the main widgets and an optional
 * leaderboard daily reward block. Each keeps the highest SoundType seen and passes it to
 * PlayRewardSound at the end.
 */
using System.Collections.Generic;
using MelriLor.Analytics;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class ChestOpenSummary : MonoBehaviour
{
    /// <summary>
    /// Widgets in this group are used only by Initialise, for the leaderboard daily reward block.
    /// </summary>
    [SerializeField]
    [Header("Daily Rewards")]
    GameObject m_dailyRewardParent;
    [SerializeField]
    LocaliseText m_summaryText;
    [SerializeField]
    Text m_tierText;
    [SerializeField]
    SmartText m_rankText;

    /// <summary>
    /// The three templates are shared by both entry points; each card reward clones one of them
    /// into whichever grid the calling entry point fills.
    /// </summary>
    [Header("Collections")]
    [SerializeField]
    GameObject m_collectionTitle;
    [SerializeField]
    GameObject m_collectionParent;
    [SerializeField]
    GameObject m_collectionGridParent;
    [SerializeField]
    ChestOpenSpellCard m_spellCardTemplate;
    [SerializeField]
    ChestOpenMonster m_monsterTemplate;
    [SerializeField]
    ChestOpenTrap m_trapTemplate;

    /// <summary>
    /// Main currency widgets filled by Initialise; InitialiseFromClaimAll only switches their
    /// containers and m_currencyParent off.
    /// </summary>
    [Header("Currency")]
    [SerializeField]
    GameObject m_currencyTitle;
    [SerializeField]
    GameObject m_currencyParent;

    [SerializeField]
    GameObject m_premiumCurrencyContainer;
    [SerializeField]
    SmartText m_premiumCurrencyText;

    [SerializeField]
    GameObject m_softCurrencyContainer;
    [SerializeField]
    SmartText m_softCurrencyText;

    [SerializeField]
    GameObject m_prestigeCurrencyContainer;
    [SerializeField]
    SmartText m_prestigeCurrencyText;

    [SerializeField]
    GameObject m_raidKeyCurrencyContainer;
    [SerializeField]
    SmartText m_raidKeyCurrencyText;

    [SerializeField]
    GameObject m_poisonCurrencyContainer;
    [SerializeField]
    SmartText m_poisonCurrencyText;

    /// <summary>
    /// Used only by InitialiseFromClaimAll: the monthly card block plus the m_cs* copies of the
    /// collection grid and currency widgets.
    /// </summary>
    [Header("Inbox Messages")]
    [SerializeField]
    GameObject m_monthlyCardRewardParent;

    [SerializeField]
    SmartText m_monthlyCardAmount;
    [SerializeField]
    Text m_monthlyCardDays;

    [SerializeField]
    GameObject m_customerServiceParent;

    [SerializeField]
    GameObject m_csCollectionGridParent;

    [SerializeField]
    GameObject m_csCurrencyParent;

    [SerializeField]
    GameObject m_csSoftCurrencyContainer;
    [SerializeField]
    SmartText m_csSoftCurrencyText;

    [SerializeField]
    GameObject m_csPremiumCurrencyContainer;
    [SerializeField]
    SmartText m_csPremiumCurrencyText;

    [SerializeField]
    GameObject m_csPrestigeCurrencyContainer;
    [SerializeField]
    SmartText m_csPrestigeCurrencyText;

    [SerializeField]
    GameObject m_csRaidKeyCurrencyContainer;
    [SerializeField]
    SmartText m_csRaidKeyCurrencyText;

    [SerializeField]
    GameObject m_csPoisonCurrencyContainer;
    [SerializeField]
    SmartText m_csPoisonCurrencyText;

    /// <summary>
    /// Declaration order is the priority. Both entry points keep the largest value seen with a &gt;
    /// comparison, so a batch with Character (1) and Premium (5) ends on Premium. Reordering the
    /// members changes which sound plays.
    /// </summary>
    enum SoundType
    {
        None,
        Character,
        SpellCard,
        Trap,
        Soft,
        Premium,
        Prestige,
        RaidKey,
        Poison,
    }

    /// <summary>
    /// Fetched from App at the start of each entry point; PlayRewardSound relies on it being set by
    /// then.
    /// </summary>
    SoundManager m_soundManager;

    /// <summary>
    /// Card cap used only by Initialise, public so Unity serialises it and it can be set per
    /// instance; InitialiseFromClaimAll uses its own local cap of 3.
    /// </summary>
    public int MaxDisplayCards = 6;

    /// <summary>
    /// Builds the claim-all summary. Null lists are replaced by empty ones, so null or empty input
    /// leaves the reward and monthly card blocks hidden and plays no sound.
    /// </summary>
    public void InitialiseFromClaimAll(List<PendingReward> rewards, List<RewardContent> monthlyRewards)
    {
        m_soundManager = App.Get<SoundManager>();
        rewards = rewards ?? new List<PendingReward>();
        monthlyRewards = monthlyRewards ?? new List<RewardContent>();

        // Start from a blank state: each container is switched on below only when a reward targets
        // it.
        m_poisonCurrencyContainer.SetActive(false);
        m_raidKeyCurrencyContainer.SetActive(false);
        m_prestigeCurrencyContainer.SetActive(false);
        m_premiumCurrencyContainer.SetActive(false);
        m_softCurrencyContainer.SetActive(false);

        m_collectionParent.SetActive(false);
        m_currencyParent.SetActive(false);

        m_csSoftCurrencyContainer.SetActive(false);
        m_csPremiumCurrencyContainer.SetActive(false);
        m_csPrestigeCurrencyContainer.SetActive(false);
        m_csRaidKeyCurrencyContainer.SetActive(false);
        m_csPoisonCurrencyContainer.SetActive(false);
        m_csCollectionGridParent.SetActive(false);

        int numCards = 0;
        int numCurrency = 0;
        SoundType soundType = SoundType.None;
        // Example: five card rewards in a row show the first three; the other two hit the continue
        // before numCards is incremented, so they neither spawn an entry nor raise soundType.
        int maxCards = 3;

        for (int i = 0; i < rewards.Count; i++)
        {
            PendingReward reward = rewards[i];
            // Any reward carrying a CharacterReward is treated as a card, and it counts toward the
            // cap even if its Type matches no case below, in which case nothing is spawned for it.
            if (reward.CharacterReward != null)
            {
                if (numCards >= maxCards)
                {
                    continue;
                }
                numCards++;
                switch (reward.Type)
                {
                    case PendingRewardType.NewCharacter:
                    case PendingRewardType.DuplicateCharacter:
                        {
                            m_csCollectionGridParent.SetActive(true);
                            // Passing false keeps the template's local position, rotation and
                            // scale under the grid instead of preserving its world placement.
                            ChestOpenMonster entry =
                                GameObject.Instantiate<ChestOpenMonster>(m_monsterTemplate, m_csCollectionGridParent.transform, false);
                            // The bool is true only for the New* label of the matched pair, so
                            // duplicates show as not new.
                            entry.ShowMonster(reward.CharacterReward, reward.Type == PendingRewardType.NewCharacter);
                            soundType = (SoundType.Character > soundType) ? SoundType.Character : soundType;
                        }
                        break;
                    case PendingRewardType.NewTrap:
                    case PendingRewardType.DuplicateTrap:
                        {
                            m_csCollectionGridParent.SetActive(true);
                            ChestOpenTrap entry =
                                GameObject.Instantiate<ChestOpenTrap>(m_trapTemplate, m_csCollectionGridParent.transform, false);
                            entry.ShowTrap(reward.CharacterReward, reward.Type == PendingRewardType.NewTrap);
                            soundType = (SoundType.Trap > soundType) ? SoundType.Trap : soundType;
                        }
                        break;
                    case PendingRewardType.NewSpellCard:
                    case PendingRewardType.DuplicateSpellCard:
                        {
                            m_csCollectionGridParent.SetActive(true);
                            ChestOpenSpellCard entry = GameObject.Instantiate<ChestOpenSpellCard>(
                                m_spellCardTemplate,
                                m_csCollectionGridParent.transform,
                                false);
                            entry.ShowSpellCard(reward.CharacterReward, reward.Type == PendingRewardType.NewSpellCard);
                            soundType = (SoundType.SpellCard > soundType) ? SoundType.SpellCard : soundType;
                        }
                        break;
                }
                // Card rewards skip the currency checks below.
                continue;
            }

            if (reward.Type == PendingRewardType.SoftCurrency)
            {
                numCurrency++;
                m_csSoftCurrencyContainer.SetActive(true);
                // Soft amounts pass 2 to CurrencyToString; the other currencies use its default.
                m_csSoftCurrencyText.text = "+<img=soft/>" + reward.CurrencyReward.CurrencyToString(2);
                soundType = (SoundType.Soft > soundType) ? SoundType.Soft : soundType;
            }
            else if (reward.Type == PendingRewardType.PremiumCurrency)
            {
                numCurrency++;
                m_csPremiumCurrencyContainer.SetActive(true);
                m_csPremiumCurrencyText.text = "+<img=premium/>" + reward.CurrencyReward.CurrencyToString();
                soundType = (SoundType.Premium > soundType) ? SoundType.Premium : soundType;
            }
            else if (reward.Type == PendingRewardType.PrestigeCurrency)
            {
                numCurrency++;
                m_csPrestigeCurrencyContainer.SetActive(true);
                m_csPrestigeCurrencyText.text = "+<img=prestige/>" + reward.CurrencyReward.CurrencyToString();
                soundType = (SoundType.Prestige > soundType) ? SoundType.Prestige : soundType;
            }
            else if (reward.Type == PendingRewardType.RaidKeyCurrency
                && m_raidKeyCurrencyText != null)
            {
                numCurrency++;
                m_csRaidKeyCurrencyContainer.SetActive(true);
                m_csRaidKeyCurrencyText.text = "+<img=attack_key/>" + reward.CurrencyReward.CurrencyToString();
                soundType = (SoundType.RaidKey > soundType) ? SoundType.RaidKey : soundType;
            }
            else if (reward.Type == PendingRewardType.PoisonCurrency
                && m_poisonCurrencyText != null)
            {
                numCurrency++;
                m_csPoisonCurrencyContainer.SetActive(true);
                m_csPoisonCurrencyText.text = "+<img=poison/>" + reward.CurrencyReward.CurrencyToString();
                soundType = (SoundType.Poison > soundType) ? SoundType.Poison : soundType;
            }
        }

        // Hidden first, then shown again if either section got content, so the block appears for
        // cards, currency, or both.
        m_customerServiceParent.SetActive(false);
        if (numCards > 0)
        {
            m_customerServiceParent.SetActive(true);
            m_csCollectionGridParent.SetActive(true);
        }
        if (numCurrency > 0)
        {
            m_customerServiceParent.SetActive(true);
            m_csCurrencyParent.SetActive(true);
        }

        // Each monthly reward counts as one payout day and their premium amounts are summed.
        // Example: three entries of 100 pick the plural days key with 3 and show
        // +<img=premium/>300; exactly one entry picks the single-day key.
        int numberOfCards = monthlyRewards.Count;
        int totalPremiumCurrencyRewarded = 0;
        for (int i = 0; i < monthlyRewards.Count; i++)
        {
            totalPremiumCurrencyRewarded += monthlyRewards[i].PremiumCurrency;
        }

        if (numberOfCards > 0)
        {
            m_monthlyCardRewardParent.SetActive(true);
            if (numberOfCards == 1)
            {
                m_monthlyCardDays.text = Singleton<Localisation>.Instance.TranslateWithParameter(
                    "MONTHLY_CARD_SINGLEDAY_OF_MONTHLY_CARD_PAYOUT",
                    numberOfCards);
            }
            else
            {
                m_monthlyCardDays.text = Singleton<Localisation>.Instance.TranslateWithParameter(
                    "MONTHLY_CARD_DAYS_OF_MONTHLY_CARD_PAYOUT",
                    numberOfCards);
            }
            m_monthlyCardAmount.text = "+<img=premium/>" + totalPremiumCurrencyRewarded.CurrencyToString();
        }
        else
        {
            m_monthlyCardRewardParent.SetActive(false);
        }

        // Monthly card payouts never change soundType, so only the rewards list decides the sound.
        PlayRewardSound(soundType);
    }

    /// <summary>
    /// Builds the chest or daily reward summary. Unlike InitialiseFromClaimAll, rewards is not
    /// replaced when null, so it must be a list. A null dailyReward hides the daily block.
    /// </summary>
    public void Initialise(
        List<PendingReward> rewards,
        LeaderboardDailyReward dailyReward)
    {
        m_soundManager = App.Get<SoundManager>();
        m_poisonCurrencyContainer.SetActive(false);
        m_raidKeyCurrencyContainer.SetActive(false);
        m_prestigeCurrencyContainer.SetActive(false);
        m_premiumCurrencyContainer.SetActive(false);
        m_softCurrencyContainer.SetActive(false);

        m_collectionGridParent.SetActive(false);

        int numCards = 0;
        SoundType soundType = SoundType.None;
        int numCurrency = 0;
        for (int i = 0; i < rewards.Count; i++)
        {
            PendingReward reward = rewards[i];
            if (reward.CharacterReward != null)
            {
                // The cap comes from MaxDisplayCards (6 by default); extra cards are skipped
                // before being counted.
                if (numCards >= this.MaxDisplayCards)
                {
                    continue;
                }
                numCards++;
                switch (reward.Type)
                {
                    case PendingRewardType.NewCharacter:
                    case PendingRewardType.DuplicateCharacter:
                        {
                            m_collectionGridParent.SetActive(true);
                            ChestOpenMonster entry =
                                GameObject.Instantiate<ChestOpenMonster>(m_monsterTemplate, m_collectionGridParent.transform, false);
                            entry.ShowMonster(reward.CharacterReward, reward.Type == PendingRewardType.NewCharacter);
                            soundType = (SoundType.Character > soundType) ? SoundType.Character : soundType;
                        }
                        break;
                    case PendingRewardType.NewTrap:
                    case PendingRewardType.DuplicateTrap:
                        {
                            m_collectionGridParent.SetActive(true);
                            ChestOpenTrap entry =
                                GameObject.Instantiate<ChestOpenTrap>(m_trapTemplate, m_collectionGridParent.transform, false);
                            entry.ShowTrap(reward.CharacterReward, reward.Type == PendingRewardType.NewTrap);
                            soundType = (SoundType.Trap > soundType) ? SoundType.Trap : soundType;
                        }
                        break;
                    case PendingRewardType.NewSpellCard:
                    case PendingRewardType.DuplicateSpellCard:
                        {
                            m_collectionGridParent.SetActive(true);
                            ChestOpenSpellCard entry = GameObject.Instantiate<ChestOpenSpellCard>(
                                m_spellCardTemplate,
                                m_collectionGridParent.transform,
                                false);
                            entry.ShowSpellCard(reward.CharacterReward, reward.Type == PendingRewardType.NewSpellCard);
                            soundType = (SoundType.SpellCard > soundType) ? SoundType.SpellCard : soundType;
                        }
                        break;
                }
                continue;
            }
            if (reward.Type == PendingRewardType.PremiumCurrency)
            {
                numCurrency++;
                m_premiumCurrencyContainer.SetActive(true);
                m_premiumCurrencyText.text = "+<img=premium/>" + reward.CurrencyReward.CurrencyToString();
                soundType = (SoundType.Premium > soundType) ? SoundType.Premium : soundType;
            }
            else if (reward.Type == PendingRewardType.SoftCurrency)
            {
                numCurrency++;
                m_softCurrencyContainer.SetActive(true);
                m_softCurrencyText.text = "+<img=soft/>" + reward.CurrencyReward.CurrencyToString(2);
                soundType = (SoundType.Soft > soundType) ? SoundType.Soft : soundType;
            }
            else if (reward.Type == PendingRewardType.PrestigeCurrency)
            {
                numCurrency++;
                m_prestigeCurrencyContainer.SetActive(true);
                m_prestigeCurrencyText.text = "+<img=prestige/>" + reward.CurrencyReward.CurrencyToString();
                soundType = (SoundType.Prestige > soundType) ? SoundType.Prestige : soundType;
            }
            else if (reward.Type == PendingRewardType.RaidKeyCurrency
                && m_raidKeyCurrencyText != null)
            {
                numCurrency++;
                m_raidKeyCurrencyContainer.SetActive(true);
                m_raidKeyCurrencyText.text = "+<img=attack_key/>" + reward.CurrencyReward.CurrencyToString();
                soundType = (SoundType.RaidKey > soundType) ? SoundType.RaidKey : soundType;
            }
            else if (reward.Type == PendingRewardType.PoisonCurrency
                && m_poisonCurrencyText != null)
            {
                numCurrency++;
                m_poisonCurrencyContainer.SetActive(true);
                m_poisonCurrencyText.text = "+<img=poison/>" + reward.CurrencyReward.CurrencyToString();
                soundType = (SoundType.Poison > soundType) ? SoundType.Poison : soundType;
            }
        }

        // Titles are switched on here and may be switched off again by the daily reward block
        // below, so this step must run first.
        if (numCards == 0)
        {
            m_collectionParent.SetActive(false);
        }
        else
        {
            m_collectionParent.SetActive(true);
            m_collectionTitle.SetActive(true);
        }

        if (numCurrency == 0)
        {
            m_currencyParent.SetActive(false);
        }
        else
        {
            m_currencyParent.SetActive(true);
            m_currencyTitle.SetActive(true);
        }

        if (dailyReward == null)
        {
            m_dailyRewardParent.SetActive(false);
        }
        else
        {
            m_dailyRewardParent.SetActive(true);
            int day = dailyReward.Day;
            // OnLocalise re-renders the summary text with the day number just set as its
            // parameter.
            m_summaryText.Parameters = new object[] { day };
            m_summaryText.OnLocalise();

            string tierText = Singleton<Localisation>.Instance.TranslateWithParameter(
                "PVP_TOURNAMENT_TIER", dailyReward.Tier);
            string payoutText = Singleton<Localisation>.Instance.Translate(
                "PVP_TOURNAMENT_PAYOUT");
            // The tier and payout strings are joined with one space.
            m_tierText.text = string.Format("{0} {1}", tierText, payoutText);

            string rankMoveString = string.Empty;
            // Lower rank numbers are better, and a PreviousRank of 0 or less shows no arrow.
            // Example: previous 5, now 8 gives the down arrow; previous 8, now 5 gives the up
            // arrow; equal ranks give none.
            if (dailyReward.PreviousRank > 0 && dailyReward.PreviousRank < dailyReward.Rank)
            {
                rankMoveString = "<img=rank/><img=down_arrow/>";
            }
            else if (dailyReward.PreviousRank > 0 && dailyReward.PreviousRank > dailyReward.Rank)
            {
                rankMoveString = "<img=rank/><img=up_arrow/>";
            }

            // The n0 format adds the current culture's group separators and no decimals, so 12345
            // becomes 12,345 under comma grouping and is shown as #12,345.
            string rank = string.Format("{0:n0}", dailyReward.Rank);
            m_rankText.SetText(rankMoveString + "#" + rank);

            // With a daily reward present, the section titles are hidden even when their sections
            // stay visible.
            m_collectionTitle.SetActive(false);
            m_currencyTitle.SetActive(false);
        }

        PlayRewardSound(soundType);
    }

    /// <summary>
    /// Maps the winning SoundType to one SFX key. Premium, Prestige and RaidKey share a key.
    /// SpellCard, Trap and Poison have no case, so a batch whose top type is one of those plays
    /// nothing, the same as None.
    /// </summary>
    void PlayRewardSound(SoundType soundType)
    {
        switch (soundType)
        {
            case SoundType.None:
                {
                    break;
                }
            case SoundType.Character:
                m_soundManager.PlaySoundType(SFXAudioKey.ChestFlow_MonsterCard);
                break;
            case SoundType.Soft:
                m_soundManager.PlaySoundType(SFXAudioKey.ChestFlow_SoftCurrency);
                break;
            case SoundType.Premium:
            case SoundType.Prestige:
            case SoundType.RaidKey:
                m_soundManager.PlaySoundType(SFXAudioKey.ChestFlow_PremiumCurrency);
                break;
        }
    }
}

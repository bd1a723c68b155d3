using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// Holds the reward table; rolls a reward row into its contents (currency amounts within the
/// row's ranges, collectables by its rarity chances) and grants contents to the wallets and the
/// collections.
/// </summary>
public class RewardManager : MonoBehaviour, IDataLoadable, IInitialised
{
    private RewardDatabase m_rewards;

    private CharacterManager m_characters;
    private TrapManager m_traps;
    private ICollectableManager m_spellCards;

    public void LoadData(IDataLoader loader)
    {
        loader.Load(RewardDatabase.ResourcesDataFile, ref m_rewards);
    }

    public void Initialise()
    {
        m_characters = ManagerCollection.Get<CharacterManager>();
        m_traps = ManagerCollection.Get<TrapManager>();
        m_spellCards = ManagerCollection.Get<SpellCardManager>();
    }

    /// <summary>
    /// Null when the table has no reward of that id.
    /// </summary>
    public RewardDefinition FindReward(string rewardId)
    {
        return m_rewards.GetDefinitionByStringId(rewardId);
    }

    /// <summary>
    /// Rolls the reward of that id; an id the table lacks is reported and gives null.
    /// </summary>
    public RewardContent CreateRewardContents(string rewardId, MultiplierTypes multipliers)
    {
        RewardDefinition reward = FindReward(rewardId);
        if (reward == null)
        {
            DKCLog.Error("RewardManager::CreateRewardContents | No reward with id '{0}'", rewardId);
            return null;
        }
        return CreateRewardContents(reward, multipliers);
    }

    /// <summary>
    /// Soft currency is the fixed range plus minutes of the rooms' income under the multipliers;
    /// the other currencies are whole numbers within their ranges, both ends included.
    /// </summary>
    public RewardContent CreateRewardContents(RewardDefinition reward, MultiplierTypes multipliers)
    {
        double softCurrency = RandomRange(reward.SoftCurrencyMin, reward.SoftCurrencyMax);
        double minutes = RandomRange(reward.SoftCurrencyMinutesMin, reward.SoftCurrencyMinutesMax);
        if (minutes > 0.0)
        {
            softCurrency += minutes * 60.0 * SingletonInstance<CurrencyGeneratorManager>.Instance.CalculateTotalMultipliedOutputPerSecond(multipliers);
        }

        return new RewardContent(
            softCurrency,
            Random.Range(reward.PremiumCurrencyMin, reward.PremiumCurrencyMax + 1),
            Random.Range(reward.PrestigeCurrencyMin, reward.PrestigeCurrencyMax + 1),
            Random.Range(reward.RaidKeysCurrencyMin, reward.RaidKeysCurrencyMax + 1),
            Random.Range(reward.PoisonCurrencyMin, reward.PoisonCurrencyMax + 1),
            RollCollectables(reward.CreateListOfCharacterRewardOptions(), m_characters),
            RollCollectables(reward.CreateListOfTrapRewardOptions(), m_traps),
            RollCollectables(reward.CreateListOfSpellRewardOptions(), m_spellCards));
    }

    /// <summary>
    /// Adds the event's card (its monster, trap or spell card) with duplicates within the reward's
    /// event range for that card's rarity; a reward with no such range adds nothing.
    /// </summary>
    public void AddEventCard(RewardContent content, RewardDefinition reward, LimitedTimeOfferDefinition.EventInfo eventInfo)
    {
        switch (eventInfo.RewardType)
        {
            case LimitedTimeOfferDefinition.LimitedTimeOfferType.Monster:
                content.Characters.AddRange(RollEventCard(eventInfo.RewardID, m_characters, reward.GetEventCharacterRewardOption));
                break;
            case LimitedTimeOfferDefinition.LimitedTimeOfferType.Trap:
                content.Traps.AddRange(RollEventCard(eventInfo.RewardID, m_traps, reward.GetEventTrapRewardOption));
                break;
            case LimitedTimeOfferDefinition.LimitedTimeOfferType.SpellCard:
                content.Spells.AddRange(RollEventCard(eventInfo.RewardID, m_spellCards, reward.GetEventSpellRewardOption));
                break;
        }
    }

    /// <summary>
    /// Rolls the reward and grants it under the context, then saves.
    /// </summary>
    public void ApplyReward(RewardDefinition reward, MultiplierTypes multipliers, EconomyTracking.Context context)
    {
        GrantRewardContents(CreateRewardContents(reward, multipliers), context, reward.ID, new List<PendingReward>());
        SingletonInstance<Profile>.Instance.ProcessSaveQueueNow();
    }

    /// <summary>
    /// Adds the currencies to the wallets and the collectables to their collections: one not owned
    /// yet is adopted and its other copies become duplicates, and one a message names at a higher level
    /// is raised to it. Each grant is added to granted.
    /// </summary>
    public void GrantRewardContents(RewardContent content, EconomyTracking.Context context, string contextId, List<PendingReward> granted)
    {
        GrantCurrency(Currency.SoftCurrency, content.SoftCurrency, PendingRewardType.SoftCurrency, context, contextId, granted);
        GrantCurrency(Currency.PremiumCurrency, content.PremiumCurrency, PendingRewardType.PremiumCurrency, context, contextId, granted);
        GrantCurrency(Currency.PrestigeCurrency, content.PrestigeCurrency, PendingRewardType.PrestigeCurrency, context, contextId, granted);
        GrantCurrency(Currency.RaidKeyCurrency, content.RaidKeysCurrency, PendingRewardType.RaidKeyCurrency, context, contextId, granted);
        GrantCurrency(Currency.PoisonCurrency, content.PoisonCurrency, PendingRewardType.PoisonCurrency, context, contextId, granted);
        GrantCollectables(content.Characters, m_characters, PendingRewardType.NewCharacter, PendingRewardType.DuplicateCharacter, granted);
        GrantCollectables(content.Traps, m_traps, PendingRewardType.NewTrap, PendingRewardType.DuplicateTrap, granted);
        GrantCollectables(content.Spells, m_spellCards, PendingRewardType.NewSpellCard, PendingRewardType.DuplicateSpellCard, granted);
    }

    private static double RandomRange(double min, double max)
    {
        return min + (max - min) * Random.value;
    }

    /// <summary>
    /// A chance's whole part is the number of sure draws and its fraction the chance of one more;
    /// each draw gives its option's collectable (or one drawn of that rarity) with duplicates
    /// within the option's range.
    /// </summary>
    private List<CharacterReward> RollCollectables(List<RewardDefinition.CharacterRewardOption> options, ICollectableManager manager)
    {
        var rewards = new List<CharacterReward>();
        foreach (RewardDefinition.CharacterRewardOption option in options)
        {
            int draws = Mathf.FloorToInt(option.Chance);
            if (Random.value < option.Chance - draws)
            {
                draws++;
            }
            for (int i = 0; i < draws; i++)
            {
                string id = option.HasSpecifiedCharacter ? option.ID : PickCollectable(manager, option.Rarity);
                int duplicates = Random.Range(option.MinDuplicates, option.MaxDuplicates + 1);
                if (id != null && duplicates > 0)
                {
                    rewards.Add(new CharacterReward(id) { Duplicates = duplicates });
                }
            }
        }
        return rewards;
    }

    private List<CharacterReward> RollEventCard(string id, ICollectableManager manager, System.Func<string, Rarity, RewardDefinition.CharacterRewardOption> getOption)
    {
        ICollectable collectable = manager != null ? manager.GetCollectableById(id) : null;
        if (collectable == null)
        {
            DKCLog.Error("RewardManager | No event card '{0}'", id);
            return new List<CharacterReward>();
        }
        RewardDefinition.CharacterRewardOption option = getOption(id, collectable.Rarity);
        return RollCollectables(option != null ? new List<RewardDefinition.CharacterRewardOption> { option } : new List<RewardDefinition.CharacterRewardOption>(), manager);
    }

    /// <summary>
    /// One of the rarity's unlocked, not limited collectables, drawn by its weight.
    /// </summary>
    private string PickCollectable(ICollectableManager manager, Rarity rarity)
    {
        var candidates = new List<ICollectable>();
        var weights = new List<int>();
        int total = 0;
        foreach (ICollectable collectable in manager != null ? manager.Collectables : new List<ICollectable>())
        {
            int weight = collectable.Rarity == rarity && collectable.IsUnlocked && !collectable.IsLimitedEdition ? DrawWeight(collectable) : 0;
            if (weight > 0)
            {
                candidates.Add(collectable);
                weights.Add(weight);
                total += weight;
            }
        }
        if (total == 0)
        {
            DKCLog.Warning("RewardManager | No {0} collectable to give", rarity);
            return null;
        }
        int draw = Random.Range(0, total);
        int index = 0;
        while (draw >= weights[index])
        {
            draw -= weights[index];
            index++;
        }
        return candidates[index].Id;
    }

    /// <summary>
    /// A monster or spell card weighs what its unlock row gives, the first-time weight while it is
    /// not owned; a collectable without such a row weighs 1.
    /// </summary>
    private int DrawWeight(ICollectable collectable)
    {
        SpellCard card = collectable as SpellCard;
        if (card != null)
        {
            return card.IsOwned ? card.Weight : card.FirstTimeWeight;
        }
        CharacterUnlockDefinition unlock = collectable is Defender ? m_characters.CharacterUnlockDatabase.GetDefinitionByStringId(collectable.Id) : null;
        if (unlock == null)
        {
            return 1;
        }
        return collectable.IsOwned ? unlock.Weight : unlock.FirstTimeWeight;
    }

    private static void GrantCurrency(Currency currency, double amount, PendingRewardType type, EconomyTracking.Context context, string contextId, List<PendingReward> granted)
    {
        if (amount > 0.0)
        {
            SingletonInstance<Profile>.Instance.GetWallet(currency).Add(amount, context, contextId);
            granted.Add(new PendingReward(type, null, amount));
        }
    }

    private static void GrantCollectables(List<CharacterReward> rewards, ICollectableManager manager, PendingRewardType newType, PendingRewardType duplicateType, List<PendingReward> granted)
    {
        foreach (CharacterReward reward in rewards)
        {
            ICollectable collectable = manager != null ? manager.GetCollectableById(reward.ID) : null;
            if (collectable == null)
            {
                DKCLog.Error("RewardManager | No collectable '{0}' to grant", reward.ID);
                continue;
            }
            bool isNew = !collectable.IsOwned;
            if (isNew)
            {
                collectable.Adopt();
                if (reward.Duplicates > 1)
                {
                    collectable.AddDuplicates(reward.Duplicates - 1);
                }
            }
            else
            {
                collectable.AddDuplicates(reward.Duplicates);
            }
            if (reward.Type != CharacterReward.RewardType.Purchase && reward.Levels > collectable.Level)
            {
                collectable.SetLevel(reward.Levels);
            }
            granted.Add(new PendingReward(isNew ? newType : duplicateType, reward, 0.0));
        }
    }
}

using System.Collections.Generic;

/// <summary>
/// A chest made from its definition in the chest table. ChestRewardManager.PrepareChest rolls its
/// contents from the definition's reward; CollectChestRewards grants them and keeps what was
/// granted in Rewards.
/// </summary>
public class Chest
{
    /// <summary>
    /// One part of what the chest gives, with the context its currencies are tracked under.
    /// </summary>
    public class Content
    {
        public RewardContent Rewards;
        public EconomyTracking.Context Context;
    }

    private readonly List<Content> m_contents = new List<Content>();
    private readonly List<PendingReward> m_rewards = new List<PendingReward>();

    public Chest(ChestDefinition definition)
    {
        Definition = definition;
        IsSaveable = true;
    }

    public ChestDefinition Definition { get; private set; }

    /// <summary>
    /// The limited-time offer the chest comes with (bought in, or won in its event); its event card
    /// is added when the chest is prepared.
    /// </summary>
    public LimitedTimeOffer Offer { get; set; }

    /// <summary>
    /// When false (a purchase is still being verified), collecting the chest leaves saving to its
    /// owner instead of saving the profile at once.
    /// </summary>
    public bool IsSaveable { get; set; }

    public List<Content> Contents
    {
        get { return m_contents; }
    }

    /// <summary>
    /// What collecting granted, in order: currencies, then monsters, traps and spell cards.
    /// </summary>
    public List<PendingReward> Rewards
    {
        get { return m_rewards; }
    }

    public void AddContent(RewardContent content, EconomyTracking.Context context)
    {
        m_contents.Add(new Content { Rewards = content, Context = context });
    }
}

using System.Collections;
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// Opens chests: rolls a chest's contents from its reward (PrepareChest), grants them and saves
/// (CollectChestRewards), then shows what it gave on the chest opening screen until that closes.
/// </summary>
public class ChestRewardManager : MonoBehaviour
{
    public void ObtainChest(Chest chest, EconomyTracking.Context context, LimitedTimeOffer offer = null)
    {
        StartCoroutine(ObtainChestRoutine(chest, context, offer));
    }

    /// <summary>
    /// A missing chest (an id the table lacks) is reported and grants nothing.
    /// </summary>
    public IEnumerator ObtainChestRoutine(Chest chest, EconomyTracking.Context context, LimitedTimeOffer offer, List<RewardContent> monthlyRewards = null)
    {
        if (chest == null)
        {
            DKCLog.Error("ChestRewardManager::ObtainChestRoutine | No chest to obtain");
            yield break;
        }
        PrepareChest(chest, offer, context);
        CollectChestRewards(chest);
        var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return sceneManager.LoadPopupAysnc(PopupType.ChestSummary);
        ChestOpenScreen screen = sceneManager.GetCurrentPopup<ChestOpenScreen>();
        screen.Show(chest, monthlyRewards);
        yield return screen.WaitForClose();
    }

    /// <summary>
    /// Rolls the chest's contents from its definition's reward, with the offer's event card,
    /// tracked under the context; a chest that has contents already (a FakeChest, or one prepared
    /// before) keeps them.
    /// </summary>
    public void PrepareChest(Chest chest, LimitedTimeOffer offer, EconomyTracking.Context context)
    {
        if (offer != null)
        {
            chest.Offer = offer;
        }
        if (chest.Contents.Count > 0)
        {
            return;
        }
        var rewardManager = ManagerCollection.Get<RewardManager>();
        RewardDefinition reward = rewardManager.FindReward(chest.Definition.RewardID);
        if (reward == null)
        {
            DKCLog.Error("ChestRewardManager::PrepareChest | Chest '{0}' has no reward '{1}'", chest.Definition.ID, chest.Definition.RewardID);
            return;
        }
        RewardContent content = rewardManager.CreateRewardContents(reward, MultiplierTypes.OnlineSpellOrTrophy);
        if (chest.Offer != null)
        {
            rewardManager.AddEventCard(content, reward, chest.Offer.EventData);
        }
        chest.AddContent(content, context);
    }

    /// <summary>
    /// Grants each of the chest's contents under its context, keeps what was granted in
    /// chest.Rewards, and saves when the chest is saveable.
    /// </summary>
    public void CollectChestRewards(Chest chest)
    {
        var rewardManager = ManagerCollection.Get<RewardManager>();
        foreach (Chest.Content content in chest.Contents)
        {
            rewardManager.GrantRewardContents(content.Rewards, content.Context, chest.Definition.ID, chest.Rewards);
        }
        DKCLog.Log("ChestRewardManager | Chest '{0}' gave {1} rewards", chest.Definition.ID, chest.Rewards.Count);
        if (chest.IsSaveable)
        {
            SingletonInstance<Profile>.Instance.ProcessSaveQueueNow();
        }
    }

    /// <summary>
    /// Obtains the chest of each daily reward from startIndex on; a chest id the table lacks is
    /// reported and skipped.
    /// </summary>
    public IEnumerator ObtainDailyRewardsRoutine(List<LeaderboardDailyReward> rewards, EconomyTracking.Context context, int startIndex)
    {
        var chestManager = ManagerCollection.Get<ChestManager>();
        for (int i = startIndex; i < rewards.Count; i++)
        {
            Chest chest = chestManager.MakeChest(rewards[i].ChestID);
            if (chest != null)
            {
                yield return ObtainChestRoutine(chest, context, null);
            }
        }
    }

    /// <summary>
    /// Grants the inbox claim's combined chest (each part under its own context), then the claim
    /// summary shows what it granted and one payout per monthly card message.
    /// </summary>
    public void ObtainInboxMultipleRewards(FakeChest chest, List<RewardContent> monthlyRewards, Chest fakeChest)
    {
        StartCoroutine(ObtainChestRoutine(chest, EconomyTracking.Context.Inbox, null, monthlyRewards));
    }
}

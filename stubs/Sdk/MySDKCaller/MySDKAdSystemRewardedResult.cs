// Stand-in for the MySDKCaller ad SDK's rewarded-video result. The stand-in has no ads: no video
// is ever available and no result or reward is ever sent; only the result's shape is here.
using System.Collections.Generic;

/// <summary>
/// What the ad SDK reports when a rewarded video ends: the event ("onComplete", "onError", ...)
/// and the rewards it grants.
/// </summary>
public class MySDKAdSystemRewardedResult
{
    public string triggeredevent;
    public List<MySDKAdSystemReward> rewards = new List<MySDKAdSystemReward>();
}

/// <summary>
/// One reward of a rewarded video: its type (the placement) and amount.
/// </summary>
public class MySDKAdSystemReward
{
    public string type;
    public int amount;
}

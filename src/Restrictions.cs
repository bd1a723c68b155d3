using System;

/// <summary>
/// The features this build may offer (incentivised videos, purchases, music with lyrics, ...).
/// </summary>
[Serializable]
public class Restrictions
{
    public bool EnableIncentives;
    public bool ReplaceIVIWithPremiumCurrency;
    public bool EnableIAP;
    public bool UseChineseInboxMessages;
    public bool EnablePSASystem;
    public bool EnableMusicWithLyrics;
    public bool EnableAllSocialNetworks;
}

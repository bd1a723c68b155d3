using MelriLor.Core;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A subscription's item in the store; SetSubtitleText gives the subtitle shown once the player
/// holds it.
/// </summary>
public class SubscriptionPopulator : MonoBehaviour
{
    public static void SetSubtitleText(Text subtitleText)
    {
        subtitleText.text = Singleton<Localisation>.Instance.Translate("SUBSCRIPTION_ACTIVE");
    }
}

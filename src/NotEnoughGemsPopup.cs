using System.Collections;
using UnityEngine;

/// <summary>
/// Tells the player they have too few gems for what they chose. When the call to action that led
/// here is named, its impression is counted.
/// </summary>
public class NotEnoughGemsPopup : Popup
{
    /// <summary>
    /// Shows the popup and runs until it is closed.
    /// </summary>
    public static IEnumerator ShowCoroutine(MonoBehaviour owner, string impressionName, CTAAnalyticGenerator.CTACategory category, string subCategory)
    {
        if (!string.IsNullOrEmpty(impressionName))
        {
            CTAAnalyticGenerator.GenerateCTAAnalyticEvent(impressionName, CTAAnalyticGenerator.CountType.Impression, category, subCategory);
        }
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return owner.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.NotEnoughGems));
        Popup popup = sceneManager.GetCurrentPopup<NotEnoughGemsPopup>();
        if (popup != null)
        {
            yield return popup.WaitForClose();
        }
    }
}

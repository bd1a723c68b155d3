using System.Collections;
using UnityEngine;

/// <summary>
/// Offered when the monthly card has few daily rewards left: shows how many remain, so the player
/// can extend the card in time.
/// </summary>
public class MonthlyCardUpsellPopup : Popup
{
    public int DaysRemaining { get; private set; }

    /// <summary>
    /// Shows the popup and runs until it is closed.
    /// </summary>
    public static IEnumerator ShowCoroutine(MonoBehaviour owner, int daysRemaining)
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return owner.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.MonthlyCardUpsell));
        MonthlyCardUpsellPopup popup = sceneManager.GetCurrentPopup<MonthlyCardUpsellPopup>();
        if (popup != null)
        {
            popup.DaysRemaining = daysRemaining;
            yield return popup.WaitForClose();
        }
    }
}

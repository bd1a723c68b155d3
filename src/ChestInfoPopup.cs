using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// What a chest holds: its type and cost, with a featured collectable (an event's card) when there
/// is one. Shown for information, or with a buy button that hands the purchase to the caller.
/// </summary>
public class ChestInfoPopup : Popup
{
    private Action m_onPurchase;

    public Chest Chest { get; private set; }
    public ChestInfoDisplayType DisplayType { get; private set; }
    public ICollectable FeaturedCollectable { get; private set; }

    /// <summary>
    /// Opens the popup for a chest; owner runs the loading.
    /// </summary>
    public static void ShowPopup(MonoBehaviour owner, Chest chest, ChestInfoDisplayType displayType, Action onPurchase, ICollectable featuredCollectable)
    {
        owner.StartCoroutine(ShowCoroutine(owner, chest, displayType, onPurchase, featuredCollectable));
    }

    private static IEnumerator ShowCoroutine(MonoBehaviour owner, Chest chest, ChestInfoDisplayType displayType, Action onPurchase, ICollectable featuredCollectable)
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return owner.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.ChestInfo));
        ChestInfoPopup popup = sceneManager.GetCurrentPopup<ChestInfoPopup>();
        if (popup != null)
        {
            popup.Chest = chest;
            popup.DisplayType = displayType;
            popup.m_onPurchase = onPurchase;
            popup.FeaturedCollectable = featuredCollectable;
        }
    }

    public void PurchasePressed()
    {
        if (DisplayType == ChestInfoDisplayType.Purchase && m_onPurchase != null)
        {
            Close();
            m_onPurchase();
        }
    }
}

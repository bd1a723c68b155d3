using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A store item's price label: the localised price of the purchasing given, else of the product's
/// own; empty while the store has not priced it.
/// </summary>
public class StoreItemText : MonoBehaviour
{
    [SerializeField] private Text m_text;

    public void PopulateText(StoreProduct product, Purchasing purchasing)
    {
        Purchasing shown = purchasing ?? product.PurchaseInformation;
        m_text.text = shown != null && shown.Pricing != null ? shown.Pricing.GetLocalisedPrice() : string.Empty;
    }
}

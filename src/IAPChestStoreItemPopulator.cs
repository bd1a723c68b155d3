using MelriLor.Store;
using UnityEngine;

/// <summary>
/// A store item sold for real money: a product row of the store section, or the chest of the
/// limited-time offer popup. It shows the product's price and buys the product.
/// </summary>
public class IAPChestStoreItemPopulator : MonoBehaviour
{
    [SerializeField]
    private string m_productIdentifier;

    [SerializeField]
    private StoreItemText m_priceText;

    private StoreProduct m_product;

    public string ProductIdentifier
    {
        get { return m_productIdentifier; }
    }

    /// <summary>
    /// Shows the price of the purchasing given, else of the product's own.
    /// </summary>
    public void Populate(StoreProduct product, Purchasing purchasing = null)
    {
        m_product = product;
        m_priceText.PopulateText(product, purchasing);
    }

    public void Purchase()
    {
        ManagerCollection.Get<PurchaseManager>().PurchaseProduct(m_product);
    }
}

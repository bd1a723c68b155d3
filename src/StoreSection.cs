using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Store;
using UnityEngine;

/// <summary>
/// The store section: the product rows and the monthly card show the catalogue's products with
/// their prices each time it gains focus, and the FOMO store the day's offers.
/// </summary>
public class StoreSection : Popup
{
    [SerializeField]
    private List<IAPChestStoreItemPopulator> m_items = new List<IAPChestStoreItemPopulator>();

    [SerializeField]
    private MonthlyCardPopulator m_monthlyCard;

    [SerializeField]
    private FomoStorePopulator m_fomoStore;

    public override void Refresh()
    {
        ProductCatalogue catalogue = Singleton<StoreManager>.Instance.Catalogue;
        foreach (IAPChestStoreItemPopulator item in m_items)
        {
            item.Populate(catalogue[item.ProductIdentifier]);
        }
        m_monthlyCard.Populate(catalogue[m_monthlyCard.ExpectedProductIdentifier]);
        m_fomoStore.Refresh();
    }
}

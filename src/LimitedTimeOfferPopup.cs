using MelriLor.Core;
using MelriLor.Store;
using UnityEngine;

/// <summary>
/// The popup of the running limited-time offer: its visuals show the bundle offered now, and buying
/// it purchases the offer's product under that bundle with the bundle's chest.
/// </summary>
public class LimitedTimeOfferPopup : Popup
{
	[SerializeField]
	private LimitedTimeOfferPopupVisuals m_visuals;

	private LimitedTimeOffer m_offer;

	public LimitedTimeOffer Offer { get { return m_offer; } }

	protected override void Awake()
	{
		base.Awake();
		m_visuals.Popup = this;
	}

	/// <summary>
	/// Takes the running offer; its chest shows the price of the bundle offered now.
	/// </summary>
	public override void Refresh()
	{
		m_offer = ManagerCollection.Get<LimitedTimeOfferManager>().GetMostRecentOffer();
		StoreProduct product;
		if (m_offer != null && Singleton<StoreManager>.Instance.Catalogue.TryGetProduct(m_offer.ProductID, out product))
		{
			m_visuals.ChestStoreItemPopulator.Populate(product, product.ProductPurchasing[m_offer.BundleIndex]);
		}
	}

	/// <summary>
	/// Buys the bundle offered now; closes when the offer has ended or is sold out.
	/// </summary>
	public void _Purchase()
	{
		StoreProduct product = null;
		LimitedTimeOfferDefinition.BundleData bundle = m_offer != null ? m_offer.BundleData : null;
		if (bundle == null || !Singleton<StoreManager>.Instance.Catalogue.TryGetProduct(m_offer.ProductID, out product))
		{
			Close();
			return;
		}
		Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(bundle.ChestID);
		chest.Offer = m_offer;
		string bundleName = product.ProductPurchasing[m_offer.BundleIndex].Name;
		ManagerCollection.Get<PurchaseManager>().PurchaseProductWithChest(product, chest, bundleName, GetType().Name);
	}

	public void _Close()
	{
		Close();
	}
}

using MelriLor.Core;
using MelriLor.Store;

/// <summary>
/// The popup of the running limited-time offer: its visuals show the bundle offered now, and buying
/// it purchases the offer's product under that bundle with the bundle's chest.
/// </summary>
public class LimitedTimeOfferPopup : Popup
{
	private LimitedTimeOffer m_offer;

	public LimitedTimeOffer Offer { get { return m_offer; } }

	protected override void Awake()
	{
		base.Awake();
		foreach (LimitedTimeOfferPopupVisuals visuals in GetComponentsInChildren<LimitedTimeOfferPopupVisuals>(true))
		{
			visuals.Popup = this;
		}
	}

	public override void Refresh()
	{
		m_offer = ManagerCollection.Get<LimitedTimeOfferManager>().GetMostRecentOffer();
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

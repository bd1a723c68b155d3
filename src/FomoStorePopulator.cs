/*
 * Fills a fixed list of store item views from the offers of FomoStoreManager, matched by index,
 * and shows the manager's remaining time. Refresh runs on creation and after each purchase for the
 * object's lifetime, but runs on new offers only while enabled. While the manager reports the
 * offers unseen, it shows a new badge and triggers a refresh animation. The timer text is polled
 * every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FomoStorePopulator : MonoBehaviour
{
	[SerializeField]
	private GameObject m_newBadge;

	[SerializeField]
	private Text m_timerText;

	[SerializeField]
	private List<FomoItemPopulator> m_items = new List<FomoItemPopulator>();

	private FomoStoreManager m_fomoManager;

	private double m_secondsRemaining;

	public Animator m_animator;

	private void Awake()
	{
		m_fomoManager = ManagerCollection.Get<FomoStoreManager>();
		m_animator = GetComponent<Animator>();
		m_fomoManager.ItemPurchased += Refresh;
		Refresh();
	}

	private void OnDestroy()
	{
		m_fomoManager.ItemPurchased -= Refresh;
	}

	private void OnEnable()
	{
		m_fomoManager.NewOffersGenerated += Refresh;
	}

	private void OnDisable()
	{
		m_fomoManager.NewOffersGenerated -= Refresh;
	}

	public void Refresh()
	{
		List<FomoOffer> offers = m_fomoManager.Offers;
		if (offers.Count != m_items.Count)
		{
			DKCLog.Error("FomoStorePopulator::Awake offer count does not match expected count.");
		}
		for (int i = 0; i < offers.Count; i++)
		{
			// Each offer gets the first override whose collectable rarity matches its own, or
			// null.
			LimitedTimeOfferFactory.FomoRewardOverride fomoOfferOverride = FindFomoOfferOverride(offers[i]);
			FomoItemPopulator fomoItemPopulator = m_items[i];
			fomoItemPopulator.Initialise(m_fomoManager, offers[i], fomoOfferOverride);
		}
		if (!m_fomoManager.HasSeenNewOffers)
		{
			m_newBadge.Show();
			m_animator.SetTrigger("FomoRefresh");
		}
		else
		{
			m_newBadge.Hide();
		}
		UpdateTimer();
	}

	private LimitedTimeOfferFactory.FomoRewardOverride FindFomoOfferOverride(FomoOffer offer)
	{
		LimitedTimeOfferFactory.FomoRewardOverrides fomoRewardOverrides = m_fomoManager.GetFomoRewardOverrides();
		if (fomoRewardOverrides == null)
		{
			return null;
		}
		for (int i = 0; i < fomoRewardOverrides.Overrides.Length; i++)
		{
			// Overrides or offers without a collectable never match.
			if (fomoRewardOverrides.Overrides[i].Collectable != null && offer.Collectable != null && fomoRewardOverrides.Overrides[i].Collectable.Rarity == offer.Collectable.Rarity)
			{
				LimitedTimeOfferFactory.FomoRewardOverride result = fomoRewardOverrides.Overrides[i];
				return result;
			}
		}
		return null;
	}

	private void Update()
	{
		UpdateTimer();
	}

	private void UpdateTimer()
	{
		// The text is only rewritten when the remaining time changes; since the field starts at 0,
		// a remaining time of 0 is not written on the first call.
		if (m_secondsRemaining != m_fomoManager.TimeRemaining)
		{
			m_secondsRemaining = m_fomoManager.TimeRemaining;
			m_timerText.SetText(m_secondsRemaining.TimeToString());
		}
	}
}

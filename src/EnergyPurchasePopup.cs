/*
 * Popup offering to reset the energy timer for premium currency, or for free when no timer is
 * running. The reset button checks the premium wallet and asks the server to reset. The wallet is
 * charged locally only when the server confirms and a timer was active. The chosen outcome is
 * exposed as PopupResult after Close.
 */
using System.Collections;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;

public class EnergyPurchasePopup : Popup
{
	public enum Result
	{
		Back,
		Continue,
		Purchase,
		CantAffordPurchase,
		MAX
	}

	[SerializeField]
	private SmartText m_priceText;

	[SerializeField]
	private SmartText m_priceCtaText;

	private Result m_result;

	private EnergyManager m_energy;

	public Result PopupResult => m_result;

	protected override void Awake()
	{
		base.Awake();
		// Back is the default, so closing any other way, or a failed reset, reports Back.
		m_result = Result.Back;
		m_energy = ManagerCollection.Get<EnergyManager>();
		Refresh();
	}

	private void OnEnable()
	{
		m_energy.EnergyTimerExpired += OnTimerExpired;
	}

	private void OnDisable()
	{
		m_energy.EnergyTimerExpired -= OnTimerExpired;
	}

	private void OnTimerExpired()
	{
		Refresh();
	}

	private void Refresh()
	{
		// This runs again when the timer expires, switching both price texts to the free label.
		if (m_energy.IsTimerActive)
		{
			m_priceText.SetText($"<img=premium/> {m_energy.RefillCost}");
			m_priceCtaText.SetText($"<img=premium/> {m_energy.RefillCost}");
		}
		else
		{
			m_priceText.SetText($"<img=premium/> {Singleton<Localisation>.Instance.Translate("FREE")}");
			m_priceCtaText.SetText($"<img=premium/> {Singleton<Localisation>.Instance.Translate("FREE")}");
		}
	}

	public void _ResetButtonPressed()
	{
		Wallet wallet = SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency);
		if (ManagerCollection.Get<EnergyManager>().CanAffordEnergyReset(wallet))
		{
			StartCoroutine(ResetEnergyCoroutine(wallet));
			return;
		}
		StartCoroutine(NotEnoughGemsPopup.ShowCoroutine(this, null, CTAAnalyticGenerator.CTACategory.IAP, null));
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Button_Generic, null);
	}

	public IEnumerator ResetEnergyCoroutine(Wallet wallet)
	{
		AppServer.AsyncOperation<EventService.ResetEnergyResult> asyncOp = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>().ResetEnergy();
		// Waits for the server call with retry handling before reading the result.
		yield return StartCoroutine(asyncOp.RetryableWait(true));
		if (asyncOp.IsSuccessful && asyncOp.Data.Reset)
		{
			m_result = Result.Purchase;
			// Only an active timer is charged for; a free reset records Purchase without touching
			// the wallet.
			if (m_energy.IsTimerActive)
			{
				ManagerCollection.Get<EnergyManager>().PurchaseEnergyReset(wallet);
			}
		}
		Close();
	}

	public void _ContinueButtonPressed()
	{
		m_result = Result.Continue;
		Close();
	}
}

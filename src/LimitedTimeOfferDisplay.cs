using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The top bar's corner for the running limited-time offer: shown while an offer runs, with the
/// time left until it ends.
/// </summary>
public class LimitedTimeOfferDisplay : MonoBehaviour
{
	[SerializeField]
	private GameObject m_content;
	[SerializeField]
	private Text m_timerText;

	private double m_secondsRemaining = -1;

	void Update()
	{
		LimitedTimeOffer offer = ManagerCollection.Get<LimitedTimeOfferManager>().GetMostRecentOffer();
		m_content.SetActive(offer != null);
		if (offer == null)
		{
			return;
		}
		// The text is only rebuilt when the whole seconds left change.
		double secondsRemaining = System.Math.Floor((offer.EndTime - DKCTime.GetCurrentServerTime()).TotalSeconds);
		if (secondsRemaining != m_secondsRemaining)
		{
			m_secondsRemaining = secondsRemaining;
			m_timerText.SetText(m_secondsRemaining.TimeToString());
		}
	}
}

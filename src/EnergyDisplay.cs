/*
 * Shows the player's remaining keys, a refill timer and a title that depends on whether more keys
 * can be earned. Refresh polls EnergyManager every frame and on its events. When the key count
 * changes, it restarts a one-second count animation from the value the player last saw.
 * ShowKeysValue advances that animation each frame until it ends, then records the shown value
 * back as KeysViewed.
 */
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class EnergyDisplay : MonoBehaviour
{
	[SerializeField]
	private SmartText m_timerText;

	[SerializeField]
	private GameObject m_timerContainer;

	[SerializeField]
	private Text m_keysTitleText;

	[SerializeField]
	private Text m_keysQuantityText;

	private EnergyManager m_energyManager;

	/// <summary>
	/// Both start at -1 so the first Refresh normally sees a change and writes the key count and
	/// timer.
	/// </summary>
	private double m_secondsRemaining = -1.0;

	private int m_keysRemaining = -1;

	private int m_prevKeysRemaining;

	private const string m_keysToFindKey = "PVP_KEYS_TO_FIND";

	private const string m_allKeysFoundKey = "PVP_KEYS_ALL_FOUND";

	private float m_progressTimeSeconds;

	private const float LERP_SECONDS = 1f;

	private void Awake()
	{
		m_energyManager = ManagerCollection.Get<EnergyManager>();
		Refresh();
	}

	private void OnEnable()
	{
		m_energyManager.EnergyTimerExpired += OnEnergyTimerExpired;
		m_energyManager.KeysChanged += OnKeysChanged;
	}

	private void OnDisable()
	{
		m_energyManager.EnergyTimerExpired -= OnEnergyTimerExpired;
		m_energyManager.KeysChanged -= OnKeysChanged;
	}

	private void Update()
	{
		Refresh();
		if (!(m_progressTimeSeconds >= 1f))
		{
			m_progressTimeSeconds += Time.deltaTime;
			ShowKeysValue();
		}
	}

	/// <summary>
	/// A tap on the keys opens the popup that resets the key timer.
	/// </summary>
	public void _ButtonPressed()
	{
		ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.EnergyPurchase);
	}

	private void OnEnergyTimerExpired()
	{
		Refresh();
	}

	private void OnKeysChanged()
	{
		Refresh();
	}

	private void Refresh()
	{
		// The title is only updated once the count animation has finished.
		if (m_progressTimeSeconds >= 1f)
		{
			if (m_energyManager.CanEarnMoreKeys())
			{
				m_keysTitleText.SetLocalisedText("PVP_KEYS_TO_FIND");
			}
			else
			{
				m_keysTitleText.SetLocalisedText("PVP_KEYS_ALL_FOUND");
			}
		}
		if (m_keysRemaining != m_energyManager.KeysRemaining)
		{
			// The animation starts from KeysViewed, the count last shown to completion, rather
			// than from the previous poll.
			m_prevKeysRemaining = m_energyManager.KeysViewed;
			m_keysRemaining = m_energyManager.KeysRemaining;
			m_progressTimeSeconds = 0f;
			ShowKeysValue();
		}
		if (m_secondsRemaining != m_energyManager.TimeRemaining)
		{
			m_secondsRemaining = m_energyManager.TimeRemaining;
			m_timerText.SetLocalisedTextParams(m_energyManager.TimeRemaining.TimeToString());
		}
		// The timer only shows once keys have been earned and time remains.
		m_timerContainer.SetActive(m_energyManager.KeysEarned > 0 && m_secondsRemaining > 0.0);
	}

	private void ShowKeysValue()
	{
		float num = Mathf.Clamp01(m_progressTimeSeconds / 1f);
		// E.g. from 10 to 7 keys at 0.5 s, Lerp gives 8.5, which is floored to 8.
		float value = Mathf.Lerp(m_prevKeysRemaining, m_keysRemaining, num);
		m_keysQuantityText.SetText(Mathf.FloorToInt(value).ToString());
		if (m_progressTimeSeconds >= 1f)
		{
			// This is recorded only at the end, so a change that interrupts the animation restarts
			// it from the older value.
			m_energyManager.KeysViewed = m_keysRemaining;
		}
	}
}

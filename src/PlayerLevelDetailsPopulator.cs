/*
 * Animates the player's XP display over one second, easing with SmoothStep from the last viewed XP
 * to the current total. Populate restarts the animation only when the total has changed since its
 * previous call. Update advances the timer, and ShowValue recomputes the display level once eased
 * XP reaches a stored threshold, then updates emblem, text and fill. When the second is up, the
 * viewed XP is written back so later runs start from it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLevelDetailsPopulator : MonoBehaviour
{
	[SerializeField]
	private Sprite[] m_levelEmblems;

	[SerializeField]
	private Image m_levelEmblemImage;

	[SerializeField]
	private Image m_xpProgressFill;

	[SerializeField]
	private Text m_progressText;

	[SerializeField]
	private GameObject m_badge;

	private float m_progressTimeSeconds;

	private int m_initialXP;

	private int m_targetXP;

	private int m_currentDisplayLevel;

	private int m_requiredXPAtCurrentDisplayLevel;

	private int m_totalXpRequiredForNextDisplayLevel;

	private int m_targetLevel;

	private PlayerLevel m_playerLevel;

	private const float LERP_SECONDS = 1f;

	public Action<PlayerLevel> LeveledUp;

	public void OnEnable()
	{
		Populate();
	}

	public void Populate()
	{
		m_playerLevel = ManagerCollection.Get<PlayerLevel>();
		// This comparison runs before m_targetXP is overwritten, and m_targetXP starts at 0, so
		// the first call restarts the animation whenever TotalXP is nonzero.
		bool flag = m_targetXP != m_playerLevel.TotalXP;
		m_initialXP = m_playerLevel.ViewedXP;
		m_targetXP = m_playerLevel.TotalXP;
		m_targetLevel = m_playerLevel.DetermineLevel(out int _, out  int _);
		bool active = m_targetLevel != m_playerLevel.ViewedLevel;
		m_badge.SetVisible(active);
		if (flag)
		{
			// Zeroing the threshold makes the next ShowValue recompute the display level for any
			// eased XP of zero or more.
			m_currentDisplayLevel = 0;
			m_requiredXPAtCurrentDisplayLevel = 0;
			m_totalXpRequiredForNextDisplayLevel = 0;
			m_progressTimeSeconds = 0f;
			ShowValue();
		}
	}

	public void OpenPopup()
	{
		ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.PlayerLevel);
		m_badge.SetVisible(false);
	}

	public void Update()
	{
		if (m_progressTimeSeconds < 1f)
		{
			m_progressTimeSeconds += Time.deltaTime;
			ShowValue();
		}
	}

	private void ShowValue()
	{
		float pct = Mathf.Clamp01(m_progressTimeSeconds / 1f);
		float num = Mathf.SmoothStep(m_initialXP, m_targetXP, pct);
		int num2 = Mathf.FloorToInt(num);
		if (num >= (float)m_totalXpRequiredForNextDisplayLevel)
		{
			int cumulativeXpRequiredForDisplayLevel;
			int requiredXPAtDisplayLevel;
			int displayLevel = m_playerLevel.DetermineLevel(num2, out cumulativeXpRequiredForDisplayLevel, out requiredXPAtDisplayLevel);
			m_requiredXPAtCurrentDisplayLevel = requiredXPAtDisplayLevel;
			m_currentDisplayLevel = displayLevel;
			// This is the threshold for the next recompute; ShowValue skips DetermineLevel while
			// eased XP stays below it.
			m_totalXpRequiredForNextDisplayLevel = num2 - cumulativeXpRequiredForDisplayLevel + m_requiredXPAtCurrentDisplayLevel;
		}
		if (m_targetLevel != m_playerLevel.ViewedLevel && m_currentDisplayLevel == m_targetLevel && LeveledUp != null)
		{
			LeveledUp(m_playerLevel);
		}
		// Progress within the level: with a threshold of 300, a requirement of 200 and eased XP of
		// 250, the text reads 150/200 and the fill is 0.75.
		int num3 = -(m_totalXpRequiredForNextDisplayLevel - m_requiredXPAtCurrentDisplayLevel - num2);
		float num4 = -(m_totalXpRequiredForNextDisplayLevel - m_requiredXPAtCurrentDisplayLevel - num);
		if (m_levelEmblemImage != null)
		{
			// Level 1 maps to the first emblem; lower levels reuse the first sprite, and levels
			// past the array reuse the last one.
			int num5 = Mathf.Clamp(m_currentDisplayLevel - 1, 0, m_levelEmblems.Length - 1);
			m_levelEmblemImage.sprite = m_levelEmblems[num5];
		}
		if (m_progressTimeSeconds >= 1f)
		{
			m_playerLevel.ViewedXP = m_targetXP;
		}
		if (m_xpProgressFill != null && m_progressText != null)
		{
			if (m_requiredXPAtCurrentDisplayLevel > 0 && m_requiredXPAtCurrentDisplayLevel < int.MaxValue)
			{
				string text = $"{num3.ToStringStandard()}/{m_requiredXPAtCurrentDisplayLevel.ToStringStandard()}";
				m_progressText.SetText(text);
				float fillAmount = num4 / (float)m_requiredXPAtCurrentDisplayLevel;
				m_xpProgressFill.fillAmount = fillAmount;
			}
			else
			{
				// A requirement of zero or int.MaxValue shows only the progress number with a full
				// bar.
				string text2 = $"{num3.ToStringStandard()}";
				m_progressText.SetText(text2);
				m_xpProgressFill.fillAmount = 1f;
			}
		}
	}
}

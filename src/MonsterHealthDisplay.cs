using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A monster's health as a bar and as "health/maximum".
/// </summary>
public class MonsterHealthDisplay : MonoBehaviour
{
	[SerializeField] private Image m_bar;
	[SerializeField] private Text m_healthText;

	/// <summary>
	/// Without showWhenFull the display hides while the monster is at full health.
	/// </summary>
	public void SetDefender(Character character, bool showWhenFull = true)
	{
		int maxHealth = character.MaxHealth;
		gameObject.SetActive(showWhenFull || character.Health < maxHealth);
		m_bar.fillAmount = maxHealth > 0 ? (float)character.Health / maxHealth : 0.0f;
		m_healthText.text = string.Format("{0}/{1}", character.Health, maxHealth);
	}
}

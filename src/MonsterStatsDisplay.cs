using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A monster's fighting numbers at its level: damage range, health, attack cooldown and power,
/// the power on defence for its own dungeon and on attack for an enemy's.
/// </summary>
public class MonsterStatsDisplay : MonoBehaviour
{
	[SerializeField] private Text m_damageText;
	[SerializeField] private Text m_healthText;
	[SerializeField] private Text m_cooldownText;
	[SerializeField] private Text m_powerText;

	public void SetDefender(Defender defender, Character.DungeonOfInterest dungeon)
	{
		gameObject.SetActive(defender != null);
		if (defender == null)
		{
			return;
		}

		Character.Side side = dungeon == Character.DungeonOfInterest.Enemy ? Character.Side.Attack : Character.Side.Defense;
		m_damageText.text = string.Format("{0}-{1}", defender.DetermineMinDamage(), defender.DetermineMaxDamage());
		m_healthText.text = defender.MaxHealth.ToString();
		m_cooldownText.text = defender.DetermineAttackCooldown().ToString("0.##");
		m_powerText.text = Mathf.RoundToInt(defender.DeterminePowerLevel(side)).ToString();
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A monster's card frame: its level, and a flourish when the level was just raised.
/// </summary>
public class MonsterFrameDisplay : MonoBehaviour
{
	[SerializeField] private Text m_levelText;
	[SerializeField] private GameObject m_levelUpEffect;

	/// <summary>
	/// A level of -1 shows the character's own level.
	/// </summary>
	public void SetDefender(Character character, int level, bool isLevelUp = false)
	{
		m_levelText.text = (level < 0 ? character.Level : level).ToString();
		if (m_levelUpEffect != null)
		{
			m_levelUpEffect.SetActive(isLevelUp);
		}
	}
}

using UnityEngine;

/// <summary>
/// A monster's skills: its active spell and its passive one, each shown only when it has one.
/// </summary>
public class MonsterSkillsDisplay : MonoBehaviour
{
	[SerializeField] private GameObject m_activeSkill;
	[SerializeField] private GameObject m_passiveSkill;

	public void SetDefender(Defender defender)
	{
		m_activeSkill.SetActive(defender != null && !string.IsNullOrEmpty(defender.Definition.SpellID));
		m_passiveSkill.SetActive(defender != null && !string.IsNullOrEmpty(defender.Definition.PassiveID));
	}
}

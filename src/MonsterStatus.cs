using UnityEngine;

/// <summary>
/// Marks on a monster's card: new, placed in a room, or waiting to revive.
/// </summary>
public class MonsterStatus : MonoBehaviour
{
	[SerializeField] private GameObject m_new;
	[SerializeField] private GameObject m_assigned;
	[SerializeField] private GameObject m_reviving;

	/// <summary>
	/// A monster that is not a collection defender (a raider) shows no mark.
	/// </summary>
	public void SetDefender(Defender defender)
	{
		bool isDefender = defender != null;
		m_new.SetActive(isDefender && defender.IsNew);
		m_assigned.SetActive(isDefender && defender.IsAssigned());
		m_reviving.SetActive(isDefender && !defender.IsAlive());
	}
}

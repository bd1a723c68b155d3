using UnityEngine;

[System.Serializable]
public class PVPKeyChestDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_keyChestId;
	/// <summary>
	/// The wait before this chest can be bought, started when the one before it is bought.
	/// </summary>
	[SerializeField]
	private int m_keyChestCooldownSeconds;

	public override string ID { get { return m_keyChestId; } }

	public string KeyChestId { get { return m_keyChestId; } }
	public int KeyChestCooldownSeconds { get { return m_keyChestCooldownSeconds; } }
}

using UnityEngine;

/// <summary>
/// One seven-day calendar: the chest id each day pays out, for a cycle type ("normal" or a special
/// event's type).
/// </summary>
[System.Serializable]
public class DailyLoginDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_id;
	[SerializeField]
	private string m_type;
	[SerializeField]
	private string[] m_rewards;

	public override string ID { get { return m_id; } }
	public string Type { get { return m_type; } }
	public string[] Rewards { get { return m_rewards; } }
}

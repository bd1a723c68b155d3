using System;
using UnityEngine;

/// <summary>
/// What a subscription or monthly card gives, keyed by its store product's "sub_id": up to three
/// spells that run while it is active and the chest its daily inbox message holds.
/// </summary>
[Serializable]
public class SubscriptionDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_subId;
	[SerializeField]
	private string m_spellId1;
	[SerializeField]
	private string m_spellId2;
	[SerializeField]
	private string m_spellId3;
	[SerializeField]
	private string m_dailyChestId;

	public override string ID { get { return m_subId; } }

	public string SpellId1 { get { return m_spellId1; } }
	public string SpellId2 { get { return m_spellId2; } }
	public string SpellId3 { get { return m_spellId3; } }
	public string DailyChestId { get { return m_dailyChestId; } }
}

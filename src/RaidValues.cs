using UnityEngine;

/// <summary>
/// The audits' numbers: the share of the gold wallet a raider takes when it reaches the end of the
/// dungeon, and the seconds between one audit and the next.
/// </summary>
public class RaidValues : DataValues
{
	public const string ResourcesDataFile = "Data/RaidValuesDatabase";

	[SerializeField]
	private float m_enemyGoldStealPercentage;
	[SerializeField]
	private float m_secondsBetweenAudits;

	/// <summary>
	/// A fraction: 0.1 takes a tenth of the wallet.
	/// </summary>
	public float EnemyGoldStealPercentage { get { return m_enemyGoldStealPercentage; } }
	public float SecondsBetweenAudits { get { return m_secondsBetweenAudits; } }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One mission of the mission table: what it counts (its type, and a parameter such as a location
/// index or a level) and the total each of its stages needs, in rising order.
/// </summary>
[Serializable]
public class MissionDefinition : DatabaseDefinition
{
	/// <summary>
	/// One bit a type, so that several types can be asked for at once; RaidAttackerDestroyed is
	/// both kinds of raider kill.
	/// </summary>
	[Flags]
	public enum Type : uint
	{
		None = 0,
		TotalRaidKeysEarned = 1u << 0,
		CompletedLeaderboardMatches = 1u << 1,
		ReachLocationLevel = 1u << 2,
		RaiderTapped = 1u << 3,
		UpgradeSpellCard = 1u << 4,
		UpgradeTrap = 1u << 5,
		UpgradeDefender = 1u << 6,
		UnlockSpellCard = 1u << 7,
		UnlockTrap = 1u << 8,
		UnlockDefender = 1u << 9,
		UpgradeAnyArtifact = 1u << 10,
		PurchaseAnyArtifact = 1u << 11,
		UpgradeAnyRoom = 1u << 12,
		PrestigeAnyMonster = 1u << 13,
		OpenAnyChest = 1u << 14,
		ReachRarityForAnyRoom = 1u << 15,
		MaxSuperCharger = 1u << 16,
		CompletedBaseCompetitions = 1u << 17,
		SentRaiders = 1u << 18,
		VictoryAgainstPlayer = 1u << 19,
		GhostlyDefenseVictory = 1u << 20,
		RaidCompleted = 1u << 21,
		PvpRaidDefenderDestroyed = 1u << 22,
		TotalAuditorRaidersDestroyed = 1u << 23,
		DestroyRaiderType = 1u << 24,
		UpgradeLocationRarity = 1u << 25,
		RaidAttackerDestroyed = TotalAuditorRaidersDestroyed | DestroyRaiderType
	}

	[SerializeField]
	private string m_id;
	[SerializeField]
	private Type m_type;
	[SerializeField]
	private string m_typeParameter = string.Empty;
	[SerializeField]
	private List<double> m_values = new List<double>();

	public override string ID { get { return m_id; } }
	public Type MissionType { get { return m_type; } }
	public string MissionTypeParameter { get { return m_typeParameter; } }
	public List<double> Values { get { return m_values; } }
}

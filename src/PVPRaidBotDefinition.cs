using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PVPRaidBotDefinition : DatabaseDefinition
{
	/// <summary>
	/// A defender of the bot's dungeon; its room is its place in the list.
	/// </summary>
	[System.Serializable]
	public class BotCharacterDefinition
	{
		public string ID;
		public int Level;
	}

	[SerializeField]
	private string m_playerNameKey;
	[SerializeField]
	private int m_leaderboardRank;
	[SerializeField]
	private List<BotCharacterDefinition> m_defenders = new List<BotCharacterDefinition>();

	public override string ID { get { return m_playerNameKey; } }

	/// <summary>
	/// The localisation key of the bot's name.
	/// </summary>
	public string PlayerNameKey { get { return m_playerNameKey; } }
	public int LeaderboardRank { get { return m_leaderboardRank; } }
	public List<BotCharacterDefinition> Defenders { get { return m_defenders; } }
}

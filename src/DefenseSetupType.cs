/// <summary>
/// The defence setups kept side by side: the player's own against audits, the player's own
/// against PvP attacks, and the opponent's dungeon loaded for a PvP raid.
/// </summary>
public enum DefenseSetupType
{
	OwnAuditDefense,
	OwnPvPDefense,
	OpponentPvPDefense
}

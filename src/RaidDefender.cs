/// <summary>
/// The view of a room's defender, under the floor's defender locator: taps poke it in the player's
/// own dungeon and hit it in an opponent's.
/// </summary>
public class RaidDefender : RaidCharacter
{
	public void Initialise(Defender defender)
	{
		m_character = defender;
		InitialiseVisualsFromDefinition(defender.Definition.ID, SpawnFacingDirection.Right, CharacterType.Attacker);
	}

	private void Update()
	{
		StandOnFloor(locators => locators.DefenderLocator);
	}
}

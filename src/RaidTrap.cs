/// <summary>
/// The view of a room's trap, under the floor's trap locator: a tap on it pokes it.
/// </summary>
public class RaidTrap : RaidCharacter
{
	private Trap m_trap;

	public Trap Trap { get { return m_trap; } }

	public void Initialise(Trap trap)
	{
		m_trap = trap;
		m_character = new TrapCharacter(trap);
	}

	private void Update()
	{
		m_character.SetLevel(m_trap.Level);
		StandOnFloor(locators => locators.TrapLocator);
	}
}

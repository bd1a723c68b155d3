/// <summary>
/// A placed trap as it stands in its room on a raid: a character at the trap's level, in the
/// trap's room, whose poke casts the trap's spell.
/// </summary>
public class TrapCharacter : Character
{
	private readonly Trap m_trap;

	public TrapCharacter(Trap trap)
		: base(CharacterDefinition.FromTrap(trap.Definition), trap.Level)
	{
		m_trap = trap;
	}

	public override int EnvironmentIndex { get { return m_trap.EnvironmentIndex; } }
	public override int RoomIndex { get { return m_trap.RoomIndex; } }
}

/// <summary>
/// A monster raiding a location: it walks from room to room, fights the defender of the room it
/// is in, and steals once it reaches the end of the dungeon.
/// </summary>
public class Raider : Character
{
	public enum State
	{
		Walking,
		Attacking,
		ReachedEnd
	}

	private readonly int m_environmentIndex;
	private int m_roomIndex = -1;

	public Raider(CharacterDefinition definition, int level, int environmentIndex)
		: base(definition, level)
	{
		m_environmentIndex = environmentIndex;
		CurrentState = State.Walking;
	}

	public State CurrentState { get; set; }

	/// <summary>
	/// Set once the raider has taken its share at the end, so it steals only once.
	/// </summary>
	public bool HasStolenCurrency { get; set; }

	/// <summary>
	/// Set when the raider stands in its attack slot of the room.
	/// </summary>
	public bool HasReachedAttackSlot { get; set; }

	/// <summary>
	/// How far from the room's defender its slot is.
	/// </summary>
	public Range SlotRangeBand { get; set; }

	public override int EnvironmentIndex { get { return m_environmentIndex; } }

	/// <summary>
	/// The room the raider is in; -1 before it enters the first.
	/// </summary>
	public override int RoomIndex { get { return m_roomIndex; } }

	public void EnterRoom(int roomIndex)
	{
		m_roomIndex = roomIndex;
		HasReachedAttackSlot = false;
		CurrentState = State.Walking;
	}

	/// <summary>
	/// Besides the regen, cooldown and spells, a living raider in its slot fires at the room's
	/// living defender.
	/// </summary>
	public override void RaidUpdate(double deltaTime)
	{
		base.RaidUpdate(deltaTime);
		m_activeSpell.UpdateTime(deltaTime);
		m_passiveSpell.UpdateTime(deltaTime);
		if (!IsAlive() || !HasReachedAttackSlot || CurrentState == State.ReachedEnd)
		{
			return;
		}

		Defender defender = ManagerCollection.Get<CharacterManager>().GetDefender(m_environmentIndex, m_roomIndex);
		CurrentState = defender != null && defender.IsAlive() ? State.Attacking : State.Walking;
		if (CurrentState == State.Attacking)
		{
			Attack(defender);
		}
	}
}

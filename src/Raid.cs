using Clicker.Core;

/// <summary>
/// One raid on a location: a raiding party walks its rooms, fights their defenders and traps, and
/// the raid ends once every raider has been sent and none is still on its way (dead or at the
/// end). An Audit is the AI's raid on the player's dungeon, a PVPRaid the player's raid on an
/// opponent's. RaidManager moves the state on: Starting, Raiding, then Completing and Complete once
/// finished, and back to Inactive at clean-up.
/// </summary>
public abstract class Raid
{
	public enum State
	{
		Inactive,
		Starting,
		Raiding,
		Rampaging,
		QuickVictory,
		Completing,
		Complete
	}

	/// <summary>
	/// How the raid ended when not by its fight: Conflict when it was called off for a schedule
	/// conflict.
	/// </summary>
	public enum WinState
	{
		None,
		Conflict
	}

	protected RaidingParty m_raidingParty;
	protected IRaidEnvironment m_environment;
	protected float m_timeElapsed;
	private int m_roomIndexReached = -1;
	private WinState m_winCondition = WinState.None;

	public State CurrentState { get; set; }

	public IRaidEnvironment Environment { get { return m_environment; } }
	public RaidingParty RaidingParty { get { return m_raidingParty; } }
	public float TimeElapsed { get { return m_timeElapsed; } }
	public WinState WinCondition { get { return m_winCondition; } }

	/// <summary>
	/// The furthest room a raider has entered, -1 before any has; the number of rooms once a raider
	/// is through them all.
	/// </summary>
	public int RoomIndexReached { get { return m_roomIndexReached; } }

	/// <summary>
	/// Set when the player let the game tap for them during the raid.
	/// </summary>
	public bool UsedAutoTap { get; set; }

	public int PlayersRemainingAlive { get { return m_raidingParty.AliveRaiders.Count; } }

	/// <summary>
	/// The shots the raiders have landed.
	/// </summary>
	public int RaidingPartyHits { get { return m_raidingParty.Hits; } }

	public abstract bool PlayerIsAttacker { get; }

	public abstract bool IsPvP();
	public abstract void Update(double deltaTime);
	public abstract bool IsDefeated();
	public abstract bool IsVictorious();

	public void SetWinCondition(WinState winCondition)
	{
		m_winCondition = winCondition;
	}

	/// <summary>
	/// The party is kept, so that RaidManager can hand it back to its pool after this.
	/// </summary>
	public virtual void CleanUp()
	{
		CurrentState = State.Inactive;
		m_roomIndexReached = -1;
		m_winCondition = WinState.None;
	}

	protected void BeginBasic(RaidingParty raidingParty, IRaidEnvironment environment)
	{
		m_raidingParty = raidingParty;
		m_environment = environment;
		m_timeElapsed = 0.0f;
		m_roomIndexReached = -1;
		m_winCondition = WinState.None;
		UsedAutoTap = false;
		CurrentState = State.Starting;
	}

	/// <summary>
	/// Never goes back: a raider that dies keeps the room it reached.
	/// </summary>
	protected void DetermineRoomIndexReached()
	{
		m_roomIndexReached = System.Math.Max(m_roomIndexReached, m_raidingParty.FurthestRoomIndex());
	}

	/// <summary>
	/// Every raider has been sent and none is still walking or fighting.
	/// </summary>
	protected virtual bool IsFinished()
	{
		if (m_raidingParty.SpawnQueueCount() > 0)
		{
			return false;
		}

		for (int i = 0; i < m_raidingParty.AliveRaiders.Count; i++)
		{
			if (m_raidingParty.AliveRaiders[i].CurrentState != Raider.State.ReachedEnd)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The raiders still standing celebrate.
	/// </summary>
	protected void VictoryAnimation()
	{
		m_raidingParty.PlayVictoryAnimation();
	}
}

using System.Collections.Generic;

/// <summary>
/// The player's raid on an opponent's dungeon: the picked monsters wait to be sent one by one, and
/// the raid ends when its time runs out or no raider is left on its way. It is won when a raider
/// gets through the dungeon.
/// </summary>
public class PVPRaid : Raid
{
	private PvPRaidSetup m_raidSetup;
	private double m_timeRemaining;

	public PvPRaidSetup RaidSetup { get { return m_raidSetup; } }

	public override bool PlayerIsAttacker { get { return true; } }

	public override bool IsPvP()
	{
		return true;
	}

	/// <summary>
	/// The picked spell cards are the player's to cast while the raid runs; SpellCardManager runs
	/// them, so the raid keeps only its raiders.
	/// </summary>
	public void Begin(List<Character> raiders, List<SpellCard> spellCards, RaidingParty raidingParty, PvPRaidSetup setup)
	{
		BeginBasic(raidingParty, setup);
		ManagerCollection.Get<SpellCardManager>().BeginRaid(spellCards);

		m_raidSetup = setup;
		m_timeRemaining = setup.TimeLimit;

		m_raidingParty.BeginRaid(raiders, setup);
	}

	/// <summary>
	/// The clock only runs while raiding.
	/// </summary>
	public override void Update(double deltaTime)
	{
		m_timeElapsed += (float)deltaTime;

		bool raiding = CurrentState == State.Raiding;
		if (raiding)
		{
			m_timeRemaining -= deltaTime;
		}

		m_raidingParty.Update(deltaTime, raiding);
		DetermineRoomIndexReached();

		if (CurrentState != State.Complete && CurrentState != State.Completing && IsFinished())
		{
			CurrentState = State.Completing;

			VictoryAnimation();
		}
	}

	protected override bool IsFinished()
	{
		return m_timeRemaining <= 0.0 || base.IsFinished();
	}

	/// <summary>
	/// Ends the raid's time now.
	/// </summary>
	public void SkipTimer()
	{
		m_timeRemaining = 0.0;
	}

	public override bool IsDefeated()
	{
		return m_raidingParty.AliveRaiders.Count == 0 && m_raidingParty.SpawnQueueCount() == 0;
	}

	public override bool IsVictorious()
	{
		if (CurrentState == State.QuickVictory)
		{
			return true;
		}

		for (int i = 0; i < m_raidingParty.AliveRaiders.Count; i++)
		{
			if (m_raidingParty.AliveRaiders[i].CurrentState == Raider.State.ReachedEnd)
			{
				return true;
			}
		}
		return false;
	}
}

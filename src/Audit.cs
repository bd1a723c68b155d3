/*
 * Runs a raid in which a raiding party attacks the player's side and each raider that reaches the
 * end takes a share of the player's soft currency. Begin must be called before Update: it resets
 * the counters and starts the party with the definition and level offset. Update advances time and
 * the party each tick, lets each raider at the end steal once, moves to Completing when IsFinished
 * reports an end, and then notifies RaidManager listeners. Chests are looked up through
 * AuditManager, keyed by this raid instance.
 */
using Clicker.Core;
using UnityEngine;

public class Audit : Raid
{
	private PvPRaidSetup m_raidSetup;
	private RaidDefinition m_definition;
	private string m_environmentDefinitionID;
	private double m_currencyLost;
	
	public RaidDefinition Definition { get { return m_definition; } }
	public string EnvironmentDefinitionID { get { return m_environmentDefinitionID; } }
	public double CurrencyLost { get { return m_currencyLost; } }

	public override bool PlayerIsAttacker { get { return false; } }

	public override bool IsPvP()
	{
		return false;
	}

	/// <summary>
	/// BeginBasic runs first, and then the counters are reset, so a reused instance does not carry
	/// over stolen currency or elapsed time.
	/// </summary>
	public void Begin(RaidDefinition raidDefinition, int levelOffset, RaidingParty raidingParty, CurrencyGeneratorGroup environment)
	{
		BeginBasic(raidingParty, environment);

		m_definition = raidDefinition;
		m_environmentDefinitionID = raidDefinition.LocationId;
		m_currencyLost = 0.0;
		m_timeElapsed = 0.0f;
		
		m_raidingParty.BeginRaid(raidDefinition, levelOffset, environment);
	} 
	
	public override void Update(double deltaTime)
	{
		m_timeElapsed += (float)deltaTime;

		// The party is told it is actively raiding only while the state is Raiding.
		m_raidingParty.Update(deltaTime, CurrentState == State.Raiding);
		DetermineRoomIndexReached();
		
		if (CurrentState != State.Complete && CurrentState != State.Completing)
		{
			for (int i = 0; i < m_raidingParty.AliveRaiders.Count; i++)
			{
				Raider raider = m_raidingParty.AliveRaiders[i];
				// Once the flag is set it stays true, so each raider calls StealSoftCurrency at
				// most once per raid.
				if (raider.CurrentState == Raider.State.ReachedEnd && raider.HasStolenCurrency == false)
				{
					raider.HasStolenCurrency = true;
					this.StealSoftCurrency();
				}
			}
			if (IsFinished())
			{
				CurrentState = State.Completing;
				
				VictoryAnimation();
			}
		}

		// Listeners are notified on every update, including after the raid has completed.
		if (ManagerCollection.Get<RaidManager>().OnRaidStatusUpdated != null)
			ManagerCollection.Get<RaidManager>().OnRaidStatusUpdated(this);
	}

	public override bool IsDefeated()
	{
		bool retValue = m_raidingParty.AliveRaiders.Count == 0;
		return retValue;
	}
	
	public override bool IsVictorious()
	{
		if (CurrentState == State.QuickVictory)
		{
			return true;
		}

		// An empty party starts at false, so it never counts as victorious. Otherwise every living
		// raider must have reached the end: with 3 alive and 2 at the end, the result is false.
		bool success = m_raidingParty.AliveRaiders.Count > 0;
		for (int i = 0; i < m_raidingParty.AliveRaiders.Count; i++)
		{
			Raider raider = m_raidingParty.AliveRaiders[i];
			success &= raider.CurrentState == Raider.State.ReachedEnd;
		}
		return success;
	}
	
	public override void CleanUp()
	{
		base.CleanUp();
		m_definition = null;
	}
	
	public void StealSoftCurrency()
	{
		// Outside Raiding nothing is taken, even though the caller has already flagged the raider
		// as having stolen.
		if (CurrentState != State.Raiding)
		{
			return;
		}

		RaidValues raidValues = ManagerCollection.Get<AuditManager>().RaidValues;
		var wallet = SingletonInstance<Profile>.Instance.GetWallet (Currency.SoftCurrency);
		// For example, a wallet of 1000 with a steal percentage of 0.1 gives 100, and 900 > 1, so
		// 100 is deducted. A wallet of 1 is never reduced.
		var value = wallet.Value * raidValues.EnemyGoldStealPercentage;

		// value must always leave 1 currency to player.
		if (wallet.Value - value > 1)
		{
			SingletonInstance<UserInterfaceManager>.Instance.TopBar.PlayCurrencyStolen(value.CurrencyToString());
			wallet.Add(-value, EconomyTracking.Context.Raid_Steal);
			m_currencyLost += value;
		}
	}

	public Chest GetCurrentChest()
	{
		return ManagerCollection.Get<AuditManager>().Chests.PeekCurrentChest(this);
	}

	public Chest TakeCurrentChest()
	{
		return ManagerCollection.Get<AuditManager>().Chests.TakeCurrentChest(this);
	}
}

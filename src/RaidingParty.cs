using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// The raiders of a raid. They wait in a queue until sent (an audit's one after another on time,
/// a PvP raid's by the player), then walk the location's open rooms from the first: in a room held
/// by a living defender a raider stops at its attack slot and fights, otherwise it walks on; a trap
/// fires at it as it comes into the trap's room. Past the last open room it has reached the end.
/// Each raider sent gets a view made from RaidManager's attacker template.
/// </summary>
public class RaidingParty
{
	/// <summary>
	/// Where a raider of each attack range stops in a defended room, counted from the room's end
	/// where raiders come in: the nearer its reach, the further in it walks.
	/// </summary>
	private static readonly float[] s_slotPositions = { 0.75f, 0.5f, 0.25f };

	private readonly List<Raider> m_aliveRaiders = new List<Raider>();
	private readonly List<Raider> m_deadRaiders = new List<Raider>();
	private readonly List<Raider> m_spawnQueue = new List<Raider>();
	private readonly List<Character> m_queuedCharacters = new List<Character>();
	private readonly List<RaidAttacker> m_views = new List<RaidAttacker>();
	private readonly ProjectileManager m_projectiles = new ProjectileManager();
	private IRaidEnvironment m_environment;
	private bool m_spawnsOnTime;
	private float m_secondsBetweenRaiders;
	private double m_secondsToNextSpawn;

	public List<Raider> AliveRaiders { get { return m_aliveRaiders; } }
	public List<Raider> DeadRaiders { get { return m_deadRaiders; } }

	/// <summary>
	/// The raiders sent so far, living or dead.
	/// </summary>
	public int TotalRaiderCount { get { return m_aliveRaiders.Count + m_deadRaiders.Count; } }

	public int Hits { get { return m_projectiles.Hits; } }

	/// <summary>
	/// An audit's raiders, at their levels raised by levelOffset (at least level 1); the first comes
	/// in at once, the rest after the definition's seconds between raiders. Raiders the
	/// CharacterDatabase does not know are left out.
	/// </summary>
	public void BeginRaid(RaidDefinition definition, int levelOffset, IRaidEnvironment environment)
	{
		m_environment = environment;
		m_spawnsOnTime = true;
		m_secondsBetweenRaiders = definition.SecondsBetweenRaiders;
		m_secondsToNextSpawn = 0.0;

		CharacterDatabase characters = ManagerCollection.Get<CharacterManager>().CharacterDatabase;
		for (int i = 0; i < definition.Raiders.Count; i++)
		{
			RaidDefinition.RaiderDefinition raider = definition.Raiders[i];
			CharacterDefinition character = characters.GetDefinitionByStringId(raider.ID, true);
			if (character != null)
			{
				Queue(new Raider(character, Mathf.Max(raider.Level + levelOffset, 1), environment.Index), null);
			}
		}
	}

	/// <summary>
	/// A PvP raid's picked monsters, each as a raider at its level and health, waiting for the
	/// player to send them.
	/// </summary>
	public void BeginRaid(List<Character> characters, IRaidEnvironment environment)
	{
		m_environment = environment;
		m_spawnsOnTime = false;

		for (int i = 0; i < characters.Count; i++)
		{
			// The opponent's dungeon is loaded by now: the player's own level and health count.
			Defender defender = (Defender)characters[i];
			Raider raider = new Raider(defender.Definition, defender.OwnLevel, environment.Index);
			raider.ApplyDamage(raider.MaxHealth - defender.OwnHealth);
			Queue(raider, defender);
		}
	}

	public int SpawnQueueCount()
	{
		return m_spawnQueue.Count;
	}

	/// <summary>
	/// Sends the first raider still waiting; null when none is.
	/// </summary>
	public Raider SpawnNext()
	{
		return m_spawnQueue.Count > 0 ? Spawn(0) : null;
	}

	/// <summary>
	/// Sends the raider made from that monster; null when it is not waiting.
	/// </summary>
	public Raider Spawn(Character character)
	{
		int index = m_queuedCharacters.IndexOf(character);
		return index >= 0 ? Spawn(index) : null;
	}

	/// <summary>
	/// Sends raiders when due, runs the raiders' fight and shots, and walks them on while
	/// raiding. Raiders that die go to the dead, and count for the raid missions.
	/// </summary>
	public void Update(double deltaTime, bool isRaiding)
	{
		if (isRaiding && m_spawnsOnTime && m_spawnQueue.Count > 0)
		{
			m_secondsToNextSpawn -= deltaTime;
			if (m_secondsToNextSpawn <= 0.0)
			{
				m_secondsToNextSpawn = m_secondsBetweenRaiders;
				SpawnNext();
			}
		}

		for (int i = 0; i < m_aliveRaiders.Count; i++)
		{
			Raider raider = m_aliveRaiders[i];
			raider.RaidUpdate(deltaTime);
			while (raider.HasProjectilesQueued())
			{
				m_projectiles.Spawn(raider, raider.DequeueProjectile().Target);
			}

			if (isRaiding)
			{
				Walk(raider, deltaTime);
			}
		}

		m_projectiles.Update(deltaTime);

		for (int i = m_aliveRaiders.Count - 1; i >= 0; i--)
		{
			Raider raider = m_aliveRaiders[i];
			if (!raider.IsAlive())
			{
				m_aliveRaiders.RemoveAt(i);
				m_deadRaiders.Add(raider);
				ManagerCollection.Get<MissionManager>().Tracker.OnRaidAttackerKilled(raider);
			}
		}
	}

	/// <summary>
	/// The furthest room a raider has been in; a raider at the end counts as one room further.
	/// </summary>
	public int FurthestRoomIndex()
	{
		int furthest = -1;
		for (int i = 0; i < m_aliveRaiders.Count; i++)
		{
			Raider raider = m_aliveRaiders[i];
			furthest = Mathf.Max(furthest, raider.CurrentState == Raider.State.ReachedEnd ? raider.RoomIndex + 1 : raider.RoomIndex);
		}
		for (int i = 0; i < m_deadRaiders.Count; i++)
		{
			furthest = Mathf.Max(furthest, m_deadRaiders[i].RoomIndex);
		}
		return furthest;
	}

	public void PlayVictoryAnimation()
	{
		for (int i = 0; i < m_views.Count; i++)
		{
			m_views[i].PlayVictoryAnimation();
		}
	}

	/// <summary>
	/// Empties the party for its next raid; the views go.
	/// </summary>
	public void CleanUp()
	{
		m_aliveRaiders.Clear();
		m_deadRaiders.Clear();
		m_spawnQueue.Clear();
		m_queuedCharacters.Clear();
		m_projectiles.Clear();
		for (int i = 0; i < m_views.Count; i++)
		{
			Object.Destroy(m_views[i].gameObject);
		}
		m_views.Clear();
		m_environment = null;
	}

	private void Queue(Raider raider, Character character)
	{
		m_spawnQueue.Add(raider);
		m_queuedCharacters.Add(character);
	}

	private Raider Spawn(int queueIndex)
	{
		Raider raider = m_spawnQueue[queueIndex];
		m_spawnQueue.RemoveAt(queueIndex);
		m_queuedCharacters.RemoveAt(queueIndex);

		raider.SlotRangeBand = raider.GetCurrentAttackRangeBand();
		m_aliveRaiders.Add(raider);
		EnterRoom(raider, 0);

		GameObject template = ManagerCollection.Get<RaidManager>().AttackerTemplate;
		if (template != null)
		{
			RaidAttacker view = Object.Instantiate(template).GetComponent<RaidAttacker>();
			view.Initialise(raider);
			view.gameObject.SetActive(true);
			m_views.Add(view);
		}
		return raider;
	}

	/// <summary>
	/// A raider at its attack slot stands while it fights (Raider.RaidUpdate); once the room's
	/// defender is dead it walks on through the room.
	/// </summary>
	private void Walk(Raider raider, double deltaTime)
	{
		if (!raider.IsAlive() || raider.IsStunned || raider.CurrentState != Raider.State.Walking)
		{
			return;
		}

		Defender defender = ManagerCollection.Get<CharacterManager>().GetDefender(raider.EnvironmentIndex, raider.RoomIndex);
		bool defended = defender != null && defender.IsAlive();
		float stop = defended ? s_slotPositions[(int)raider.SlotRangeBand] : 1.0f;
		float position = Mathf.MoveTowards(raider.RoomPosition, stop, (float)(raider.DetermineMovementSpeed() * deltaTime));
		raider.SetRoomPosition(position);
		if (position < stop)
		{
			return;
		}

		if (defended)
		{
			raider.HasReachedAttackSlot = true;
		}
		else if (m_environment.FloorIsUnlocked(raider.RoomIndex + 1))
		{
			EnterRoom(raider, raider.RoomIndex + 1);
		}
		else
		{
			raider.CurrentState = Raider.State.ReachedEnd;
		}
	}

	/// <summary>
	/// The trap of the room, while it has a charge, hits the raider coming in for its power.
	/// </summary>
	private void EnterRoom(Raider raider, int roomIndex)
	{
		raider.EnterRoom(roomIndex);
		raider.SetRoomPosition(0.0f);

		Trap trap = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().GetAssignedTrap(raider.EnvironmentIndex, roomIndex);
		if (trap != null && trap.UseCharge())
		{
			raider.Damage(new DamageInfo(Mathf.RoundToInt(trap.DeterminePowerLevel()), DamageType.Defender));
		}
	}
}

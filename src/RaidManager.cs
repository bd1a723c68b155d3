/*
 * Runs the game's two kinds of raid: an audit in a chosen environment and a PvP raid. One reusable
 * instance of each is created at initialisation, and a current-raid reference points at whichever
 * was started last. A raid starts with a pooled raiding party and raises OnRaidStarted. UpdateTime
 * then advances it each tick: it moves Starting to Raiding, holds still while certain popups show,
 * updates projectiles and defenders, and ends the raid once it reaches Completing. An audit
 * finishes in a coroutine that waits for popups to close, blocks input, feeds the reward manager
 * and later starts the rewards flow; EndRewardsFlow then cleans the audit up and returns its party
 * to the pool. Win counts for the current prestige are reset on prestige and saved through
 * key-value storage.
 */
using Clicker.Core;
using Fabric.Crashlytics;
using MelriLor.Core;
using MelriLor.Core.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class RaidManager : MonoBehaviour, IInitialised, IUpdatable, IProfileDelegate
{
	/// <summary>
	/// Caps the pool. ReturnRaidingParty drops a party instead of pushing it once the pool holds
	/// this many, so at most one idle party is kept.
	/// </summary>
	private const   int MAX_RAIDING_PARTIES    = 1;

	/// <summary>
	/// For a raid that finishes normally, subscribers hear Started, then Ended, then
	/// AllRaidsFinished, and CleanUp last when the party is returned. A postponed raid gets Ended
	/// and CleanUp only.
	/// </summary>
	public Action<Raid>		OnRaidStarted;
	public Action<Raid>		OnRaidEnded;
	public Action<Raid>		OnRaidCleanUp;
	public Action			OnRaidAllRaidsFinished;
	public Action<Raid>		OnRaidStatusUpdated;
	public Action<Audit>	OnAuditEnded;

	public Action<Projectile>							OnProjectileAdded;
	public Action<Projectile>							OnProjectileRemoved;
	public Action<Projectile, Vector3 /* position */>	OnProjectileImpactAdded;
	public Action<RaidProjectileImpact>					OnProjectileImpactRemoved;

	public Action OnRewardsClaimed;

	[SerializeField]
	private        int          m_roomsRequiredForRaid = 4;

	[SerializeField]
	private        PVPRaidUI    m_raidUIPrefab;

	[SerializeField]
	[Header( "Templates" )]
	private        GameObject   m_attackerTemplate;
	public GameObject AttackerTemplate { get { return m_attackerTemplate; } }

	[SerializeField]
	private        GameObject   m_defenderTemplate;
	public GameObject DefenderTemplate { get { return m_defenderTemplate; } }

	[SerializeField]
	private        GameObject   m_projectileTemplate;
	public GameObject ProjectileTemplate { get { return m_projectileTemplate; } }

	[SerializeField]
	private        GameObject m_trapTemplate;
	public GameObject TrapTemplate { get { return m_trapTemplate; } }

	/// <summary>
	/// Added as a component in Initialise. InRewardSequence and the audit end path read it, so
	/// neither can be used before Initialise runs.
	/// </summary>
	private RaidRewardManager m_rewardsManager;

	private ProjectileManager	m_projectiles                 = new ProjectileManager();

	/// <summary>
	/// Sized to the pool cap. TakeRaidingParty pops from it, or builds a new party when it is
	/// empty.
	/// </summary>
	private Stack< RaidingParty > m_raidingPartyPool = new Stack< RaidingParty >( MAX_RAIDING_PARTIES );

	private Audit 			        m_audit;
	private PVPRaid			        m_pvpRaid;
	/// <summary>
	/// Set to m_audit or m_pvpRaid when either starts, and cleared only by CleanUpPvPRaid. After an
	/// audit it keeps pointing at the now inactive audit, which is why callers test it with
	/// IsActive rather than against null.
	/// </summary>
	private Raid                    m_currentRaid;

	private int				        m_pvpRaidsWonThisPrestige   = 0;
	public int PVPRaidsWonThisPrestige { get { return m_pvpRaidsWonThisPrestige; } }

	private int                     m_auditRaidsWonThisPrestige = 0;
	public int AuditRaidsWonThisPrestige { get { return m_auditRaidsWonThisPrestige; } }

	public int TotalRaidsWonThisPrestige { get { return m_auditRaidsWonThisPrestige + m_pvpRaidsWonThisPrestige; } }

	public PVPRaidUI PVPRaidUI { get { return m_raidUIPrefab; } }

	public bool InRewardSequence { get { return m_rewardsManager.InRewardSequence; } }

	private bool				m_paused	                = false;
	/// <summary>
	/// Manual pause flag, checked first by RaidShouldPause. Setting it stops projectile, defender
	/// and raid updates whatever popup is showing.
	/// </summary>
	public bool Paused
	{
		get
		{
			return m_paused;
		}
		set
		{
			m_paused    = value;
		}
	}

	/// <summary>
	/// Subscribes to prestige and creates the reward manager and both raid objects. Shutdown
	/// removes the same subscription, so the two calls must be paired.
	/// </summary>
	public void Initialise()
	{
		ManagerCollection.Get< PrestigeManager >().OnPrestigeDataPass += OnPrestige;

		m_rewardsManager    = this.gameObject.AddComponent< RaidRewardManager >();
		m_rewardsManager.Initialise( this );

		m_audit             = new Audit();

		m_pvpRaid		    = new PVPRaid();
	}

	public void Shutdown()
	{
		ManagerCollection.Get< PrestigeManager >().OnPrestigeDataPass -= OnPrestige;
	}

	/// <summary>
	/// Does no environment or running-raid checks of its own; those live in IsValidRaidEnvironment.
	/// It always returns true.
	/// </summary>
	public bool StartAuditAtEnvironment( RaidDefinition definition, int levelOffset, CurrencyGeneratorGroup environment )
	{
		RaidingParty raidingParty = TakeRaidingParty();

		m_audit.Begin( definition, levelOffset, raidingParty, environment );
		m_currentRaid   = m_audit;

		if( OnRaidStarted != null )
		{
			OnRaidStarted( m_audit );
		}

		return true;
	}

	/// <summary>
	/// Shared end step for audits, PvP raids and postponed raids. It raises OnRaidEnded, then
	/// reports the raid to the mission tracker.
	/// </summary>
	private void RaidEnded( Raid raid )
	{
		if( OnRaidEnded != null )
		{
			OnRaidEnded( raid );
		}

		ManagerCollection.Get< MissionManager >().Tracker.OnRaidFinished( raid );
	}

	/// <summary>
	/// Inactive or null raids are ignored, so a repeat call is a no-op. Otherwise it switches every
	/// generator in the raid's environment back on, undoing the per-room switch-off that UpdateTime
	/// applies during an audit, then cleans the raid and returns its party to the pool.
	/// </summary>
	private void CleanUpRaid( Raid raid )
	{
		if( IsActive( raid ) == false )
		{
			return;
		}

		if( OnRaidCleanUp != null )
		{
			OnRaidCleanUp( raid );
		}

		CurrencyGeneratorManager generatorManager = ManagerCollection.Get< CurrencyGeneratorManager >();
		for( int i = 0; i < generatorManager.MaxGeneratorsPerGroup; ++i )
		{
			CurrencyGenerator generator = generatorManager.GetGenerator( raid.Environment.Index, i );
			generator.IsActive = true;
		}
		
		raid.CleanUp();

		ReturnRaidingParty( raid.RaidingParty );
	}

	#region Audit

	/// <summary>
	/// Only the audit's state is checked here, not the PvP raid's. A missing or unpurchased
	/// environment fails, and counting stops as soon as the required number of purchased rooms is
	/// reached.
	/// </summary>
	private bool IsValidRaidEnvironment( int environmentIndex )
	{
		// Preconditions...

		// - No other raids are running...
		if( m_audit.CurrentState != Raid.State.Inactive )
		{
			return false;
		}

		// - Environment has to be unlocked...
		CurrencyGeneratorGroup environment = ManagerCollection.Get< CurrencyGeneratorManager >().GetCurrencyGeneratorGroup( environmentIndex );
		if( environment == null || environment.IsPurchased == false )
		{
			return false;
		}

		// - There are enough rooms available...
		List<CurrencyGenerator> rooms = environment.Generators;

		int numPurchasedRooms = 0;
		for( int room = 0; room < rooms.Count; room++ )
		{
			if( rooms[ room ].IsPurchased == true )
			{
				numPurchasedRooms++;

				if( numPurchasedRooms >= m_roomsRequiredForRaid )
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Same early-stopping room count as IsValidRaidEnvironment, but only for group 0, with no
	/// state or purchase check on the group itself.
	/// </summary>
	public bool IsEnoughRoomsUnlockedForRaidsAnywhere()
	{
		//First, grab the first currency generator (it's always the first tavern)
		CurrencyGeneratorGroup firstTavern = ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(0);

		//Then, let's see if there are enough rooms unlocked
		List< CurrencyGenerator > rooms = firstTavern.Generators;

		int numPurchasedRooms = 0;
		for( int room = 0; room < rooms.Count; room++ )
		{
			if( rooms[ room ].IsPurchased == true )
			{
				numPurchasedRooms++;

				if( numPurchasedRooms >= m_roomsRequiredForRaid )
				{
					return true;
				}
			}
		}


		return false;
	}

	/// <summary>
	/// The guard lets the end coroutine start only once. The coroutine sets Complete straight away,
	/// so later ticks no longer see Completing.
	/// </summary>
	public void EndAudit( Audit audit )
	{
		if( audit.CurrentState != Raid.State.Complete )
		{
			StartCoroutine( EndRaidCoroutine( audit ) );
		}
	}

	/// <summary>
	/// PvP counterpart of EndAudit. It ends the raid synchronously instead of through a coroutine.
	/// </summary>
	public void EndRaid( PVPRaid raid )
	{
		if( raid.CurrentState != Raid.State.Complete )
		{
			EndPvPRaid( raid );
		}
	}

	/// <summary>
	/// The order matters here. It marks the audit Complete, waits until no popup or section is
	/// open, blocks input, records the audit with the reward manager, raises events and counts a
	/// win. It then waits 1.1 seconds before re-enabling input and starting the rewards flow. The
	/// Crashlytics calls only record a report; execution carries on after them.
	/// </summary>
	private IEnumerator EndRaidCoroutine( Audit raid )
	{
		raid.CurrentState = Raid.State.Complete;

		yield return new WaitUntil( () => ManagerCollection.Get< SceneTransitionManager >().CurrentPopupOrSectionType == PopupType.None );

		if( raid == null ) {
			Fabric.Crashlytics.Crashlytics.RecordCustomException
			(
				"NullReferenceException",
				"Missing Raid reference",
				new StackTrace()
			);
		}

		InputManager input = ManagerCollection.Get< InputManager >();
		if ( input == null) {
			Fabric.Crashlytics.Crashlytics.RecordCustomException
			(
				"NullReferenceException",
				"Missing InputManager reference",
				new StackTrace()
			);
		}
		input.DisableSystem( InputBlockFlags.RaidResults );

		if( m_rewardsManager == null) {
			Fabric.Crashlytics.Crashlytics.RecordCustomException
			(
				"NullReferenceException",
				"Missing RewardsManager reference",
				new StackTrace()
			);
		}

		m_rewardsManager.AddCompletedAudit( raid );

		OnAuditEnded( raid );

		// A true IsDefeated result is what increments the audit win counter.
		bool playerSuccess  = raid.IsDefeated();
		if( playerSuccess == true )
		{
			m_auditRaidsWonThisPrestige++;
		}

		RaidEnded( raid );

		yield return new WaitForSeconds( 1.1f );

		input.EnableSystem( InputBlockFlags.RaidResults );

		if( OnRaidAllRaidsFinished != null )
		{
			OnRaidAllRaidsFinished();
		}

		m_rewardsManager.StartRewardsFlow();
	}

	/// <summary>
	/// Cleans the audit only when it is the current raid and Complete, so a call from
	/// CleanUpPvPRaid leaves the audit untouched. OnRewardsClaimed is raised in every case.
	/// </summary>
	public void EndRewardsFlow()
	{
		if( m_currentRaid == m_audit && m_audit.CurrentState == Raid.State.Complete )
		{
			CleanUpRaid( m_audit );
		}

		if( OnRewardsClaimed != null )
		{
			OnRewardsClaimed();
		}
	}

	#endregion

	#region Helper

	private RaidingParty TakeRaidingParty()
	{
		RaidingParty result     = null;

		if( m_raidingPartyPool.Count > 0 )
		{
			result  = m_raidingPartyPool.Pop();
		}
		else
		{
			result  = new RaidingParty();
		}

		return result;
	}

	/// <summary>
	/// Null is ignored. A party is cleaned even when the pool is full and it is discarded.
	/// </summary>
	private void ReturnRaidingParty( RaidingParty raidingParty )
	{
		if( raidingParty != null )
		{
			raidingParty.CleanUp();

			if( m_raidingPartyPool.Count < MAX_RAIDING_PARTIES )
			{
				m_raidingPartyPool.Push( raidingParty );
			}
		}
	}

	#endregion


	#region Helpfull

	/// <summary>
	/// Linear scan that returns on the first match; an empty list gives false.
	/// </summary>
	private static bool Any< T >( List<T> list, Func< T, bool > pred )
	{
		for( int i = 0; i < list.Count; ++i )
		{
			if( pred( list[ i ] ) == true )
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Cleaning the audit is a no-op when it is inactive. Only the audit is cleaned here, while
	/// both win counters are zeroed.
	/// </summary>
	private void OnPrestige()
	{
		CleanUpRaid( m_audit );

		m_pvpRaidsWonThisPrestige   = 0;
		m_auditRaidsWonThisPrestige = 0;
	}


	/// <summary>
	/// Returns true when manually paused or when one of the listed popups is open. For CourierIVI
	/// and SuperCharger it pauses only while an ad is playing. Any other popup type, including
	/// None, lets the raid run.
	/// </summary>
	public bool RaidShouldPause()
	{
		if( Paused == true )
		{
			return true;
		}

		bool result			= false;

		PopupType popupType = ManagerCollection.Get< SceneTransitionManager >().CurrentPopupOrSectionType;
		switch( popupType )
		{
		
		case PopupType.CloudConflict:
		{
			result			= true;
			break;
		}
		case PopupType.SocialShare:
		{
			result			= true;
			break;
		}
		case PopupType.CourierIVI:
		{
			AdvertisingManager adManager = ManagerCollection.Get< AdvertisingManager >();
			result              = adManager.IsPlaying;
			break;
		}
		case PopupType.DefenderSelect:
		{
			result          = true;
			break;
		}
		case PopupType.CollectableInfo:
		{
			result          = true;
			break;
		}
		
		case PopupType.PvPBattlePause:
		{
			result		= true;
			break;
		}
		
		case PopupType.PvPMatchmaking:
		{
			result			= true;
			break;
		}
		case PopupType.SuperCharger:
		{
			AdvertisingManager adManager = ManagerCollection.Get< AdvertisingManager >();
			result              = adManager.IsPlaying;
			break;
		}
		
		case PopupType.LimitedTimeOffer:
		{
			result = true;
			break;
		}
		
		case PopupType.LimitedTimeEvent:
		{
			result = true;
			break;
		}
		
		}


		return result;
	}

	#endregion

	#region Raid Getters

	public bool IsInRaid()
	{
		return IsActive( m_currentRaid );
	}

	public Raid GetCurrentRaid()
	{
		return m_currentRaid;
	}

	/// <summary>
	/// Looks at m_pvpRaid directly, not at the current-raid reference.
	/// </summary>
	public bool IsPvP()
	{
		return IsActive( m_pvpRaid );
	}

	public PVPRaid GetCurrentPvPRaid()
	{
		return m_pvpRaid;
	}

	/// <summary>
	/// The conflict win state is set before RaidEnded, so the listeners and the mission tracker see
	/// it. OnRaidAllRaidsFinished is not raised here, and m_currentRaid keeps its value.
	/// </summary>
	public void PostponeActiveRaids( bool isDueToScheduleConflict = false )
	{
		Raid raid = GetCurrentRaid();
		if( IsActive( raid ) == true )
		{
			if( isDueToScheduleConflict == true )
			{
				raid.SetWinCondition( Raid.WinState.Conflict );
			}

			RaidEnded( raid );
			
			CleanUpRaid( raid );
		}
	}

#endregion

	#region pvp

	/// <summary>
	/// Any active raid is postponed first, which returns its party before a new one is taken. The
	/// returned raid is always m_pvpRaid.
	/// </summary>
	public Raid StartPvPRaid( PvPRaidSetup setup, List< Character > raiders, List< SpellCard > spellCards )
	{
		Raid result			= null;

		PostponeActiveRaids();

		int environmentIndex			= setup.EnvironmentIndex;

		DKCLog.Debug( "Started PVP raid in environment index {0}",
					  environmentIndex );

		RaidingParty raidingParty = TakeRaidingParty();
		m_pvpRaid.Begin( raiders, spellCards, raidingParty, setup );

		result  = m_currentRaid   = m_pvpRaid;

		if( OnRaidStarted != null )
		{
			OnRaidStarted( m_pvpRaid );
		}

		return result;
	}

	/// <summary>
	/// The count is read before spawning, so the result says whether raiders remain afterwards.
	/// With 1 queued it returns false and spawns the last one; with 3 queued it returns true and
	/// leaves 2. Outside the raiding states nothing spawns and it returns false.
	/// </summary>
	public bool SpawnNextPvPRaider()
	{
		bool result         = false;
		if( IsRaiding( m_pvpRaid ) == true )
		{
			result = m_pvpRaid.RaidingParty.SpawnQueueCount() > 1;

			Raider raider   = m_pvpRaid.RaidingParty.SpawnNext();
			
			ManagerCollection.Get< CollectionSoundManager >().PlayPokeSound( raider, CollectionAudioKey.Poke, false, false );
		}

		return result;
	}

	/// <summary>
	/// True only when Spawn returns a raider. Outside the raiding states it returns false without
	/// spawning.
	/// </summary>
	public bool SpawnPvPRaider( Character character )
	{
		bool result = false;
		if( IsRaiding( m_pvpRaid ) == true )
		{
			result = m_pvpRaid.RaidingParty.Spawn( character ) != null;
		}

		return result;
	}

	/// <summary>
	/// A win counts only when the raid is victorious and the energy manager can still earn keys. A
	/// raid that isn't m_pvpRaid is logged but still ended.
	/// </summary>
	private void EndPvPRaid( Raid raid )
	{
		raid.CurrentState = Raid.State.Complete;

		EnergyManager energyManager = ManagerCollection.Get< EnergyManager >();
		bool playerSuccess  = raid.IsVictorious() && energyManager.CanEarnMoreKeys();
		if( playerSuccess == true )
		{
			m_pvpRaidsWonThisPrestige++;
		}

		if( m_pvpRaid != raid )
		{
			DKCLog.Error( "Non-current pvp raid ended" );
		}

		RaidEnded( raid );

		if( OnRaidAllRaidsFinished != null )
		{
			OnRaidAllRaidsFinished();
		}
	}

	/// <summary>
	/// Clears the current reference only when it matches, then cleans up and runs EndRewardsFlow.
	/// Because the reference is now null, the audit branch there does not fire.
	/// </summary>
	public void CleanUpPvPRaid( Raid raid )
	{
		if( m_currentRaid == raid )
		{
			m_currentRaid   = null;
		}
		else
		{
			DKCLog.Error( "Non-current pvp raid cleaned up" );
		}

		CleanUpRaid( raid );
		EndRewardsFlow();
	}

#endregion


	#region Update Loop

	private bool IsInRoomAndIsInState( Raider raider, int roomIndex, Raider.State state )
	{
		return raider.RoomIndex == roomIndex && raider.CurrentState == state;
	}

	public static bool IsInRoom( Raider raider, int roomIndex )
	{
		return raider.RoomIndex == roomIndex;
	}

	/// <summary>
	/// Filters the current raid's alive raiders by room index. It returns an empty enumerator when
	/// no raid is active.
	/// </summary>
	public PredicateEnumerator< Raider, int > RaidersInRoom( int environmentIndex, int roomIndex )
	{
		return IsActive( m_currentRaid ) ? new PredicateEnumerator< Raider, int >( m_currentRaid.RaidingParty.AliveRaiders, IsInRoom, roomIndex ) : new PredicateEnumerator< Raider, int >();
	}

	/// <summary>
	/// Clears the effect on both alive and dead raiders of the current raid; with no active raid it
	/// does nothing.
	/// </summary>
	public void ClearOngoingEffect( ulong id )
	{
		if( IsActive( m_currentRaid ) == true )
		{
			for( int i = 0; i < m_currentRaid.RaidingParty.AliveRaiders.Count; ++i )
			{
				Raider raider = m_currentRaid.RaidingParty.AliveRaiders[ i ];

				raider.ClearOngoingEffect( id );
			}

			for( int i = 0; i < m_currentRaid.RaidingParty.DeadRaiders.Count; ++i )
			{
				Raider raider = m_currentRaid.RaidingParty.DeadRaiders[ i ];


				raider.ClearOngoingEffect( id );
			}
		}
	}

	/// <summary>
	/// Null counts as inactive. Every state other than Inactive, including Completing and Complete,
	/// counts as active.
	/// </summary>
	public static bool IsActive( Raid raid )
	{
		return raid != null && raid.CurrentState != Raid.State.Inactive;
	}

	/// <summary>
	/// Yields the current raid once if it is active, and nothing otherwise.
	/// </summary>
	[Obsolete( "Multi raids are no longer a thing" )]
	public SingleRaidEnumerator ActiveRaids()
	{
		SingleRaidEnumerator result = new SingleRaidEnumerator( m_currentRaid );
		return result;
	}

	/// <summary>
	/// Only Starting, Raiding, Rampaging and QuickVictory count as raiding. Completing, Complete
	/// and Inactive don't.
	/// </summary>
	public static bool IsRaiding( Raid raid )
	{
		return raid != null
			   && (raid.CurrentState == Raid.State.Starting || raid.CurrentState == Raid.State.Raiding || raid.CurrentState == Raid.State.Rampaging || raid.CurrentState == Raid.State.QuickVictory);
	}

	/// <summary>
	/// Yields the current raid once only if it is active and in the Raiding state.
	/// </summary>
	[Obsolete( "Multi raids are no longer a thing" )]
	public SingleRaidEnumerator RaidingRaids()
	{
		SingleRaidEnumerator result = new SingleRaidEnumerator( m_currentRaid, Raid.State.Raiding );
		return result;
	}

	public int RaidingRaidsCount()
	{
		int result			= IsRaiding( m_currentRaid ) ? 1 : 0;

		return result;
	}

	public int ActiveRaidsCount()
	{
		int result			= IsActive( m_currentRaid ) ? 1 : 0;

		return result;
	}

	public Audit GetCurrentAudit()
	{
		return m_audit;
	}

	public bool EnvironmentIsBeingRaided( int environmentIndex )
	{
		bool result			= GetRaidInEnvironmentStatus( environmentIndex ) != Raid.State.Inactive;
		return result;
	}

	/// <summary>
	/// Only the current raid can match. It must be active and its environment index must be equal,
	/// otherwise the result is null.
	/// </summary>
	public Raid GetRaidInEnvironment( int environmentIndex )
	{
		Raid result		    = null;
		if( IsActive( m_currentRaid ) == true && m_currentRaid.Environment.Index == environmentIndex)
        {
            result          = m_currentRaid;
		}

		return result;
	}

	private Raid.State GetRaidInEnvironmentStatus( int environmentIndex )
	{
		Raid.State result	= Raid.State.Inactive;

		Raid raid = GetRaidInEnvironment(environmentIndex);
		if( raid != null )
		{
			result			= raid.CurrentState;
		}


		return result;
	}

	/// <summary>
	/// Moving from Starting to Raiding uses up the whole tick and returns, so nothing else updates
	/// on that frame. After the pause check, projectiles update before defenders, so projectiles
	/// spawned this tick first move on the next one. Defenders update on every unpaused tick
	/// whether or not a raid is active.
	/// </summary>
	public void UpdateTime( double deltaTime )
	{
		// Since we're safe from our Raid Starting state changing to raiding,
		// I'll move this logic to right here.
		if (m_currentRaid != null && m_currentRaid.CurrentState == Raid.State.Starting)
		{
			m_currentRaid.CurrentState = Raid.State.Raiding;
			return;
		}

		if( RaidShouldPause() == true )
		{
			return;
		}

		m_projectiles.Update( deltaTime );
		{
			DefenseSetup defense            = ManagerCollection.Get< DefenseSetupManager >().GetCurrentDefenseSetup();

			List< Defender > defenders      = defense.Defenders;
			for( int i = 0; i < defenders.Count; ++i )
			{
				Defender defender           = defenders[ i ];

				defender.RaidUpdate( deltaTime );

				// Drains every projectile the defender queued during its update.
				while( defender.HasProjectilesQueued() == true )
				{
					Character.ProjectileSpawn spawn     = defender.DequeueProjectile();
					m_projectiles.Spawn( defender, spawn.Target );
				}
			}
		}

		if( m_audit.CurrentState != Raid.State.Inactive )
		{
			m_audit.Update( deltaTime );

			// Completing hands off to EndAudit, which moves the audit to Complete, so this branch
			// fires once.
			if( m_audit.CurrentState == Raid.State.Completing )
			{
				EndAudit( m_audit );
			}
			else if( m_audit.CurrentState == Raid.State.Raiding )
			{
				CurrencyGeneratorManager generatorManager = ManagerCollection.Get< CurrencyGeneratorManager >();
				for( int i = 0; i < ( int )generatorManager.MaxGeneratorsPerGroup; ++i )
				{
					CurrencyGenerator generator = generatorManager.GetGenerator( m_audit.Environment.Index, i );
					// Generators whose index is above RoomIndexReached stay active; reached rooms
					// are switched off. For example, with RoomIndexReached 1 and four generators,
					// 0 and 1 go inactive while 2 and 3 stay active. CleanUpRaid switches them all
					// back on.
					generator.IsActive          = i > m_audit.RoomIndexReached;
				}

			}
		}

		if( m_pvpRaid.CurrentState != Raid.State.Inactive )
		{
			m_pvpRaid.Update( deltaTime );

			if( m_pvpRaid.CurrentState == Raid.State.Completing )
			{
				EndRaid( m_pvpRaid );
			}
		}
	}

	public void AddTime( double deltaTime )
	{
	}

	public string Id { get { return GetType().Name; } }

	/// <summary>
	/// The audit counter is stored under the key without the PVP prefix. LoadProfile reads the same
	/// two keys, defaulting to 0.
	/// </summary>
	public void SaveProfile()
	{
		KeyValueStorage.SetValue( "RaidManager_PVPRaidsWonThisPrestige", m_pvpRaidsWonThisPrestige );
		KeyValueStorage.SetValue( "RaidManager_RaidsWonThisPrestige",    m_auditRaidsWonThisPrestige );
	}

	public void LoadProfile()
	{
		m_pvpRaidsWonThisPrestige		= ( int )KeyValueStorage.GetValue( "RaidManager_PVPRaidsWonThisPrestige", 0 );
		m_auditRaidsWonThisPrestige		= ( int )KeyValueStorage.GetValue( "RaidManager_RaidsWonThisPrestige", 0 );
	}

	public void PostLoadProfile()
	{
	}

	/// <summary>
	/// Exposed in the inspector's context menu. It forwards to the PvP raid's SkipTimer.
	/// </summary>
	[ContextMenu( "SkipTimer" )]
	public void SkipTimer()
	{
		if( m_pvpRaid != null )
		{
			m_pvpRaid.SkipTimer();
		}
	}


	#endregion

	#region Helper Structs

	/// <summary>
	/// Enumerates at most one raid, optionally filtered by an expected state, without allocating a
	/// list.
	/// </summary>
	public struct SingleRaidEnumerator : IEnumerator< Raid >
	{
		private bool                m_done;

		private Raid                m_raid;
		private Raid.State?         m_expectedState;

		public SingleRaidEnumerator( Raid raid, Raid.State? expectedState = null )
		{
			m_done              = false;
			
			m_raid              = raid;
			m_expectedState     = expectedState;
		}

		public Raid Current
		{
			get
			{
				return m_raid;
			}
		}

		public bool MoveNext()
		{
			// Can be true only on the first call after construction or Reset, and then only when
			// the raid is active and matches the expected state if one was given.
			bool result = !m_done && IsActive(m_raid) && ((m_expectedState != null && m_raid.CurrentState == m_expectedState) || m_expectedState == null);
			m_done = true;
			return result;
		}

		/// <summary>
		/// Allows the single raid to be enumerated again.
		/// </summary>
		public void Reset()
		{
			m_done              = false;
		}

		object IEnumerator.Current
		{
			get
			{
				DKCLog.Warning( "Accessed PredicateEnumerator using the IEnumerator interface!" );
				return Current;
			}
		}

		public void Dispose()
		{
		}
	}

	#endregion
}

/*
 * Runs one player-versus-player attack from start to finish as a coroutine-driven state machine.
 * GoRaiding copies the chosen attackers and spell cards, then either builds an intro bot opponent
 * or asks the event service for opponents. It picks one opponent at random, loads that opponent's
 * dungeon into the shared OpponentPvPDefense setup and starts a raid. When the raid manager
 * reports the end, HandleRaidEnded runs EndResultsCoroutine, which tallies casualties, shows and
 * submits results, restores the local dungeon and returns to Nothing. Intro bot progress is kept
 * in key-value storage through SaveProfile and LoadProfile, and the bot and level-offset tables
 * come from LoadData.
 */
using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Storage;
using System.Collections;
using System;
using System.Collections.Generic;
using DragonKeep.UI;
using System.Reflection;
using AppServer;

/// <summary>Class for managing PVP attack raid logic</summary>
public sealed class PVPAttackRaidManager : MonoBehaviour, IProfileDelegate, IDataLoadable
{
	/// <summary>
	/// Declaration order matters: the opponent getters test m_state &gt; SelectingOpponent, so only
	/// the last three values count as having a chosen opponent.
	/// </summary>
	public enum State
	{
		Nothing,
		Matchmaking,
		SelectingOpponent,
		GoingToOpponentDungeon,
		Raiding,
		DisplayingRaidResults,
	}

	/// <summary>
	/// Raised with the new state on every ChangeState call, including repeated transitions back to
	/// Nothing.
	/// </summary>
	public Action<State> StateChanged;

	public const float ATTACK_RAID_TIME_LIMIT = 120.0f;

	/// <summary>
	/// Replaced on each attempt; GoRaiding goes on only when its Matches list is non-null and
	/// non-empty.
	/// </summary>
	EventService.GetOpponentsResult m_currentOpponents = new EventService.GetOpponentsResult();

	/// <summary>
	/// Owned copy of the caller's attackers, so the caller can change its own list safely; cleared
	/// when an attempt fails and when a raid ends.
	/// </summary>
	List<Character> m_selectedMonsters = new List<Character>();
	List<SpellCard> m_selectedSpellCards = new List<SpellCard>();
	/// <summary>
	/// Assigned just after the switch to SelectingOpponent and reset to null in
	/// EndResultsCoroutine; result submission reads its id.
	/// </summary>
	LeaderboardEntry m_selectedOpponent = null;
	State m_state = State.Nothing;
	EventService m_eventService;
	/// <summary>
	/// Set once an opponent is chosen, sent with the attack result, and reset to 0 at raid end.
	/// </summary>
	long m_eventId;
	PvPRaidSetup m_raidSetup = null;
	Raid m_raid = null;
	/// <summary>
	/// Reset at the start of each GoRaiding; when true, EndResultsCoroutine skips bot progress, the
	/// tally and submission.
	/// </summary>
	bool m_forfeit = false;
	/// <summary>
	/// Position in m_botData of the next intro bot; it advances after each raid that ends without a
	/// forfeit and is saved by SaveProfile.
	/// </summary>
	int m_introBotIndex = 0;
	bool m_isBotsDone = false;
	/// <summary>
	/// Both tables are filled by LoadData and may stay null; the bot path and ModifyDefenderLevels
	/// test for null before use.
	/// </summary>
	PVPRaidBotDatabase m_botData = null;
	PVPDefenseLevelOffsetDatabase m_levelOffsetData = null;

	public State CurrentState { get { return m_state; } }
	public bool DidForfeit { get { return m_forfeit; } }

	/// <summary>
	/// Must run before GoRaiding, which uses this service for SetEnergy and GetOpponents.
	/// </summary>
	public void Initialise(EventService eventService)
	{
		m_eventService = eventService;
	}

	public void Shutdown()
	{
	}

	/// <summary>
	/// Returns an empty string until the state is past SelectingOpponent, and also when the alias
	/// is null.
	/// </summary>
	public string GetOpponentName()
	{
		string name = string.Empty;
		if (m_state > State.SelectingOpponent && m_selectedOpponent != null)
		{
			name = m_selectedOpponent.alias ?? string.Empty;
		}
		return name;
	}

	/// <summary>
	/// Defaults to level 1 under the same conditions as GetOpponentName.
	/// </summary>
	public int GetOpponentLevel()
	{
		int level = 1;
		if (m_state > State.SelectingOpponent && m_selectedOpponent != null)
		{
			level = m_selectedOpponent.u.level;
		}
		return level;
	}

	public bool GetOpponentSubscribed()
	{
		bool subscribed = false;
		if (m_state > State.SelectingOpponent && m_selectedOpponent != null)
		{
			subscribed = m_selectedOpponent.IsSubscriber;
		}
		return subscribed;
	}

	/// <summary>
	/// Any state other than Nothing counts, including matchmaking and results display, so GoRaiding
	/// refuses to start a second attempt.
	/// </summary>
	public bool IsRaiding()
	{
		return m_state != State.Nothing;
	}

	public void Forfeit()
	{
		// Set before EndRaid so that EndResultsCoroutine, when it runs for this raid, sees the
		// forfeit and skips results.
		m_forfeit = true;
		PVPRaid currentPvPRaid = ManagerCollection.Get<RaidManager>().GetCurrentPvPRaid();
		if (RaidManager.IsActive(currentPvPRaid))
		{
			ManagerCollection.Get<RaidManager>().EndRaid(currentPvPRaid);
		}
	}

	/// <summary>
	/// A coroutine that must be run through StartCoroutine; after a raid starts, it leaves cleanup
	/// to EndResultsCoroutine.
	/// </summary>
	public IEnumerator GoRaiding(long eventID, List<Character> selectedMonsters, List<SpellCard> spellCards)
	{
		if (!IsRaiding())
		{
			// Checked before any state change, so an empty selection opens no popup and leaves the
			// state at Nothing.
			if (selectedMonsters.Count == 0)
			{
				DKCLog.Warning("Tried to go raiding with no monsters selected.");
				yield break;
			}

			m_forfeit = false;

			// Make a copy so the client doesn't modify the list being used for remote saving
			m_selectedMonsters.Clear();
			m_selectedMonsters.AddRange(selectedMonsters);
			// From here on, the parameters refer to the manager's own lists.
			selectedMonsters = m_selectedMonsters;

			m_selectedSpellCards.Clear();
			m_selectedSpellCards.AddRange(spellCards);
			spellCards = m_selectedSpellCards;

			ChangeState(State.Matchmaking);
			// The matchmaking popup is loaded before any network wait, so the player can cancel
			// (PVPMatchmakingPopup.ShouldAbort) during the waits that follow.
			yield return StartCoroutine(ManagerCollection.Get<SceneTransitionManager>().LoadPopupAysnc(PopupType.PvPMatchmaking));

			// One reconnect attempt is awaited if the dedicated server is down; its outcome is not
			// checked here.
			if (!ManagerCollection.Get<OnlineServiceManager>().IsDedicatedServerConnected())
			{
				yield return App.AttemptReconnect();
			}

			// Computed from the copied lists; the same value is later stored as
			// AttackerPowerLevel.
			int totalPowerLevel = this.GetAttackPowerLevel();
			bool opponentIsBot = false;

			// Intro bots are served in table order while the data is loaded, not skipped, and the
			// index is in range. With 3 definitions and an index of 1, the second bot is the
			// opponent.
			if (m_botData != null && !m_isBotsDone && m_introBotIndex < m_botData.Count)
			{
				// Cleared first, so a failed SetEnergy can't reuse matches from an earlier
				// attempt; the attempt then ends as "Failed to get opponents".
				m_currentOpponents = new EventService.GetOpponentsResult();
				int cooldownSeconds = ManagerCollection.Get<EnergyManager>().CooldownSeconds;
				// For a bot, the server only receives the energy cooldown, and no opponent query
				// is made; the returned request still updates the energy manager.
				var operation = m_eventService.SetEnergy(eventID, cooldownSeconds);
				yield return StartCoroutine(operation.RetryableWait());

				if (operation.IsSuccessful)
				{
					opponentIsBot = true;
					m_currentOpponents = new EventService.GetOpponentsResult();
					m_currentOpponents.Matches = new List<LeaderboardEntry>();

					PVPRaidBotDefinition bot = m_botData[m_introBotIndex];
					m_currentOpponents.Matches.Add(CreateLeaderboardEntryForBot(bot, m_selectedMonsters));

					EnergyManager energyManager = ManagerCollection.Get<EnergyManager>();
					if (energyManager != null)
					{
						energyManager.ParseEnergyRequest(operation.Request);
					}
				}
			}
			else
			{
				// Fills m_currentOpponents, or returns early without touching it if the player
				// cancels.
				yield return MatchMakeNewOpponent(eventID, totalPowerLevel);
			}

			// Abort is checked again because the player may cancel during the waits above.
			if (m_currentOpponents.Matches != null && m_currentOpponents.Matches.Count > 0 && !PVPMatchmakingPopup.ShouldAbort)
			{
				m_eventId = eventID;

				ChangeState(State.SelectingOpponent);
				// Integer Random.Range excludes the maximum, so with 3 matches the index is 0, 1
				// or 2.
				int opponent = UnityEngine.Random.Range(0, m_currentOpponents.Matches.Count);
				m_selectedOpponent = m_currentOpponents.Matches[opponent];

				AppServer.UserState opponentUserState = m_selectedOpponent.u;

				// The opponent's room-level grid is padded before any dungeon loading reads it.
				TouchUpUserData(m_selectedOpponent, m_selectedMonsters);
				ManagerCollection.Get<CharacterManager>().SaveProfile();

				// EnvironmentIndex and OpponentPowerLevel are filled in later by
				// LoadRemoteDungeonAndSelectRaidEnvironment.
				m_raidSetup = new PvPRaidSetup();
				m_raidSetup.OpponentLevel = opponentUserState.level;
				m_raidSetup.AttackerLevel = ManagerCollection.Get<PlayerLevel>().DetermineLevel();
				var currencyManager = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>();
				m_raidSetup.NumberOfUnlockedRooms = currencyManager.MaxGeneratorsPerGroup;
				m_raidSetup.AttackerPowerLevel = totalPowerLevel;
				m_raidSetup.OpponentName = m_selectedOpponent.alias;
				m_raidSetup.TimeLimit = ManagerCollection.Get<DatabaseManager>().PVPRaidValues.RaidTimeSeconds;

				ManagerCollection.Get<LeaderboardEventManager>().OnPVPMatchUp();

				ChangeState(State.GoingToOpponentDungeon);
				// Each failure branch below calls RestoreLocalDungeon because loading may have
				// swapped part of the local data before failing.
				bool loadedSuccessfully = LoadRemoteDungeonAndSelectRaidEnvironment(opponentUserState, m_raidSetup);

				if (loadedSuccessfully)
				{
					// Tier-based level boosts apply only to real opponents; bot defenders keep
					// their generated levels.
					if (!opponentIsBot)
					{
						int localTier = LeaderboardEventManagerUtilities.GetLocalPlayerCurrentTierID();
						ModifyDefenderLevels(localTier);
					}

					// A power of zero means no raidable defense was found, and it is handled as a
					// failure.
					if (m_raidSetup.OpponentPowerLevel > 0)
					{
						var sceneTransitionManager = ManagerCollection.Get<SceneTransitionManager>();
						// The opponent defense stays inactive while the popup shows and is turned
						// back on only if the raid actually starts.
						ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OpponentPvPDefense).Active = false;
						PVPMatchmakingPopup matchmakingPopup = sceneTransitionManager.GetCurrentPopup<PVPMatchmakingPopup>();

						if (matchmakingPopup != null && !PVPMatchmakingPopup.ShouldAbort)
						{
							matchmakingPopup.Populate(m_raidSetup, m_selectedOpponent);
							// The player may cancel in this popup, which is why ShouldAbort is
							// checked again right after.
							yield return matchmakingPopup.WaitForClose();
						}

						RaidManager raidManager = ManagerCollection.Get<RaidManager>();
						// Cleared so that a cancelled or failed start falls into the restore
						// branch below.
						m_raid = null;
						if (!PVPMatchmakingPopup.ShouldAbort)
						{
							ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OpponentPvPDefense).Active = true;
							NotifyDefendersOfRaidStarted();
							m_raid = raidManager.StartPvPRaid(m_raidSetup, m_selectedMonsters, m_selectedSpellCards);
						}

						if (m_raid != null)
						{
							// Subscribed only once a raid exists; HandleRaidEnded removes itself,
							// so each raid is handled once.
							raidManager.OnRaidEnded += HandleRaidEnded;
							SingletonInstance<EnvironmentManager>.Instance.JumpToRoom(-1);
							ChangeState(State.Raiding);
							// Leaves the state at Raiding and skips the shared failure tail below.
							yield break;
						}
						else
						{
							RestoreLocalDungeon();
							if (PVPMatchmakingPopup.ShouldAbort)
							{
								DKCLog.Log("Player cancelled raiding after dungeon loaded");
							}
							else
							{
								DKCLog.Error("Failed to start PVP raid!");
							}
						}
					}
					else
					{
						RestoreLocalDungeon();
						DKCLog.Error("Opponent had no raidable dungeons!");
					}
				}
				else
				{
					RestoreLocalDungeon();
					DKCLog.Error("Failed to load remote dungeon!");
				}
			}
			else if (PVPMatchmakingPopup.ShouldAbort)
			{
				DKCLog.Log("Player cancelled matchmaking");
			}
			else
			{
				DKCLog.Warning("Failed to get opponents");
			}
			// Shared tail for every failure or cancellation after matchmaking began.
			ManagerCollection.Get<SceneTransitionManager>().ClosePopupOrSection(PopupType.PvPMatchmaking);
			ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.PvPHub);
			m_selectedMonsters.Clear();
			ChangeState(State.Nothing);
		}
		else
		{
			DKCLog.Warning("Tried to go raiding when already raiding.");
		}
	}

	public int GetAttackPowerLevel()
	{
		// Each part is rounded before the two are added, so 10.4 and 5.4 give 10 + 5 = 15 rather
		// than 16. It reads the stored selection, so it reflects the last GoRaiding call.
		int monsterPowerLevel = Mathf.RoundToInt(PowerLevel.CalculateForAttackers(m_selectedMonsters));
		int spellCardPowerLevel = Mathf.RoundToInt(PowerLevel.CalculateForSpellCards(m_selectedSpellCards));
		return monsterPowerLevel + spellCardPowerLevel;
	}

	/// <summary> Finds an opponent to raid with the closest possible power level</summary>
	public IEnumerator MatchMakeNewOpponent(long eventID, int attackPower)
	{
		// Steps through the retryable wait by hand so it can stop between steps when the player
		// cancels; on cancel it returns without reading the operation's data.
		int cooldownSeconds = ManagerCollection.Get<EnergyManager>().CooldownSeconds;
		var operation = m_eventService.GetOpponents(eventID, cooldownSeconds, attackPower);
		var operationRunner = operation.RetryableWait();

		while (operationRunner.MoveNext())
		{
			if (PVPMatchmakingPopup.ShouldAbort)
			{
				yield break;
			}
			else
			{
				yield return operationRunner.Current;
			}
		}

		if (operation.IsSuccessful)
		{
			EnergyManager energyManager = ManagerCollection.Get<EnergyManager>();
			if (energyManager != null)
			{
				energyManager.ParseEnergyRequest(operation.Request);
			}

			m_currentOpponents = operation.Data;
			if (m_currentOpponents.Matches != null)
			{
				// Iterates backwards so RemoveAt doesn't shift entries not yet visited.
				for (int i = m_currentOpponents.Matches.Count - 1; i >= 0; --i)
				{
					if (!MassageUserData(m_currentOpponents.Matches[i], m_selectedMonsters))
					{
						m_currentOpponents.Matches.RemoveAt(i);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns false on any failure or exception and logs the exception. It switches the active
	/// setup and loads characters before artifacts, so a false result can leave partly loaded data
	/// for the caller to restore. A dloc of -1 picks the location with the highest defense power:
	/// powers 0, 12.5 and 8 give index 1, and all zeros leave -1. OpponentPowerLevel is then set
	/// from the whole setup's power, not only from the chosen location.
	/// </summary>
	static bool LoadRemoteDungeonAndSelectRaidEnvironment(AppServer.UserState opponentUserState, PvPRaidSetup pvpRaidState)
	{
		bool loadedSuccessfully = false;
		try
		{
			DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
			defenseSetupManager.ChangeActiveSetupType(DefenseSetupType.OpponentPvPDefense);
			ManagerCollection.Get<CharacterManager>().LoadRemoteDungeon(opponentUserState);

			DefenseSetup defenseSetup = defenseSetupManager.GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);
			defenseSetup.LoadRemoteDungeon(opponentUserState);
			bool artifactsLoadedSuccessfully = ManagerCollection.Get<ArtifactManager>().LoadRemoteDungeon(opponentUserState);

			if (!artifactsLoadedSuccessfully)
			{
				return false;
			}

			float bestPowerLevel = 0.0f;
			int environmentIndex = opponentUserState.dloc;

			if (environmentIndex == -1)
			{
				Clicker.Core.CurrencyGeneratorManager generatorSetup = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>();
				for (int i = 0; i < generatorSetup.MaxGeneratorGroups; ++i)
				{
					float locationPower = defenseSetup.CalculatePowerLevelForLocation(i, Character.Side.Defense);
					if (locationPower > bestPowerLevel)
					{
						environmentIndex = i;
						bestPowerLevel = locationPower;
					}
				}
			}

			// Get the overall power level for the opponent
			bestPowerLevel = PowerLevel.CalculateForSetup(DefenseSetupType.OpponentPvPDefense, Character.Side.Defense);

			pvpRaidState.EnvironmentIndex = environmentIndex;
			pvpRaidState.OpponentPowerLevel = Mathf.RoundToInt(bestPowerLevel);

			bool dungeonLoaded = SingletonInstance<EnvironmentManager>.Instance.LoadRemoteDungeon(opponentUserState, pvpRaidState);
			if (!dungeonLoaded)
			{
				return false;
			}

			loadedSuccessfully = true;
		}
		catch (Exception ex)
		{
			DKCLog.Exception(ex);
			// Exceptions are also sent to Crashlytics as a custom report named after this step.
			Fabric.Crashlytics.Crashlytics.RecordCustomException("LoadRemoteDungeonException", ex.Message, ex.StackTrace);
			loadedSuccessfully = false;
		}

		return loadedSuccessfully;
	}

	/// <summary>
	/// Undoes a remote load in order: artifacts, characters, opponent setup, then the active type
	/// back to OwnAuditDefense and the environment. Exceptions are logged and swallowed, so callers
	/// can still close popups and reset state.
	/// </summary>
	static void RestoreLocalDungeon()
	{
		try
		{
			DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
			DefenseSetup opponentDefenseSetup = defenseSetupManager.GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);

			ManagerCollection.Get<ArtifactManager>().RestoreLocalDungeon();
			ManagerCollection.Get<CharacterManager>().RestoreLocalDungeon();
			opponentDefenseSetup.UnloadRemoteDungeon();
			defenseSetupManager.ChangeActiveSetupType(DefenseSetupType.OwnAuditDefense);
			SingletonInstance<EnvironmentManager>.Instance.RestoreLocalDungeon();
		}
		catch (Exception ex)
		{
			DKCLog.Exception(ex);
			Fabric.Crashlytics.Crashlytics.RecordCustomException("RestoreLocalDungeonException", ex.Message, ex.StackTrace);
		}
	}

	void HandleRaidEnded(Raid raid)
	{
		// Unsubscribes first, so later raid endings don't reach this manager until a new raid
		// subscribes again.
		ManagerCollection.Get<RaidManager>().OnRaidEnded -= HandleRaidEnded;
		StartCoroutine(EndResultsCoroutine(raid));
	}

	public IEnumerator EndResultsCoroutine(Raid raid)
	{
		// Only the raid this manager started, and only if it is PvP, gets results. Any other raid
		// only restores the local dungeon, but both paths run the same final cleanup and return to
		// Nothing.
		if ((raid == m_raid) && (raid.IsPvP()))
		{
			if (!m_forfeit)
			{
				// Bot progress advances after any finished non-forfeit raid, bot or real. With 3
				// bots, an index of 2 becomes 3, and the bots are marked done.
				if (m_introBotIndex < m_botData.Count)
				{
					++m_introBotIndex;
					if (m_introBotIndex >= m_botData.Count)
					{
						m_isBotsDone = true;
					}
				}

				DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
				DefenseSetup defenseSetup = defenseSetupManager.GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);
				var defenders = defenseSetup.Defenders;

				var result = new PvPAttackResult();

				result.SetValuesFromDefender(m_selectedOpponent);
				result.Location = m_raidSetup.EnvironmentIndex;
				// Clamped so that a raid that reached no room scores 0 rather than a negative
				// value.
				result.AttackScore = Mathf.Max(raid.RoomIndexReached, 0);
				result.DefenderPowerLevel = m_raidSetup.OpponentPowerLevel;
				result.AttackerPowerLevel = m_raidSetup.AttackerPowerLevel;
				// Only defenders in the raided location are counted; a defender counts as dead at
				// a health of 0 or less.
				result.DefenderCasualties = DeadDefenderCount(defenders, m_raidSetup.EnvironmentIndex);
				result.TotalDefenders = TotalDefenderCount(defenders, m_raidSetup.EnvironmentIndex);
				result.AttackerCasualties = raid.RaidingParty.DeadRaiders.Count;
				// Total attackers is the dead count plus the alive count, so 2 dead and 3 alive
				// give 5.
				result.TotalAttackers = result.AttackerCasualties + raid.RaidingParty.AliveRaiders.Count;
				result.AttackerMonsterID = ManagerCollection.Get<CharacterManager>().GetAvatarMonsterID(result.Location);

				yield return StartCoroutine(SendResultsAndDisplaySummaryCoroutine(result));
			}

			// The local dungeon is restored only after the tally and submission, because the tally
			// reads the opponent's defenders.
			RestoreLocalDungeon();
			ManagerCollection.Get<OnlineServiceManager>().SubmitDungeonState();
			ManagerCollection.Get<SpellCardManager>().ResetSpellEffects();
			ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.PvPHub);
		}
		else
		{
			RestoreLocalDungeon();
		}

		ManagerCollection.Get<RaidManager>().CleanUpPvPRaid(raid);
		m_raidSetup = null;
		m_eventId = 0;
		m_selectedMonsters.Clear();
		m_selectedOpponent = null;
		ChangeState(State.Nothing);
	}

	/// <summary>
	/// Counts defenders at the given location whose health is 0 or less.
	/// </summary>
	static int DeadDefenderCount(List<Defender> defenders, int locationIndex)
	{
		int deadDefenders = 0;
		for (int d = 0; d < defenders.Count; ++d)
		{
			if ((defenders[d].EnvironmentIndex == locationIndex) && (defenders[d].Health <= 0))
			{
				deadDefenders++;
			}
		}
		return deadDefenders;
	}

	/// <summary>
	/// Counts every defender at the given location, alive or dead.
	/// </summary>
	static int TotalDefenderCount(List<Defender> defenders, int locationIndex)
	{
		int totalDefenders = 0;
		for (int d = 0; d < defenders.Count; ++d)
		{
			if (defenders[d].EnvironmentIndex == locationIndex)
			{
				totalDefenders++;
			}
		}
		return totalDefenders;
	}

	/// <summary>
	/// For each selected monster, looks for a raider with the same Definition among the alive
	/// raiders and then the dead ones; the first match wins. The stored fraction is Health /
	/// MaxHealth, so 30 of 120 gives 0.25. A monster with no raider stores 1.0 and logs an error,
	/// which keeps the list the same length as the selection.
	/// </summary>
	static void StoreHealthPercentage(List<float> raiderDamageResult, List<Character> selectedMonsters, Raid raid)
	{
		for (int s = 0; s < selectedMonsters.Count; ++s)
		{
			Character monsterDefinition = selectedMonsters[s];

			Raider raider = null;
			for (int a = 0; a < raid.RaidingParty.AliveRaiders.Count; ++a)
			{
				Raider alive = raid.RaidingParty.AliveRaiders[a];
				if (alive.Definition == monsterDefinition.Definition)
				{
					raider = alive;
					break;
				}
			}

			if (raider == null)
			{
				for (int d = 0; d < raid.RaidingParty.DeadRaiders.Count; ++d)
				{
					Raider dead = raid.RaidingParty.DeadRaiders[d];
					if (dead.Definition == monsterDefinition.Definition)
					{
						raider = dead;
						break;
					}
				}
			}

			if (raider != null)
			{
				float hpPer = (float)raider.Health / (float)raider.MaxHealth;
				raiderDamageResult.Add(hpPer);
			}
			else
			{
				raiderDamageResult.Add(1.0f);
				DKCLog.Error("Missing raider on return");
			}
		}
	}

	/// <summary>
	/// Expects one fraction per monster, in the same order, as StoreHealthPercentage produces. The
	/// damage is current health minus floor(MaxHealth × fraction): health 100, max 120 and 0.25
	/// give 100 − 30 = 70.
	/// </summary>
	static void ApplyHealth(List<Character> selectedMonsters, List<float> raiderHPPercent)
	{
		for (int s = 0; s < selectedMonsters.Count; ++s)
		{
			Character monsterDefinition = selectedMonsters[s];
			float healthPercentage = raiderHPPercent[s];
			int damageAmount = monsterDefinition.Health - Mathf.FloorToInt(monsterDefinition.MaxHealth * healthPercentage);
			monsterDefinition.Damage(new DamageInfo(damageAmount, DamageType.None));
		}
	}

	IEnumerator SendResultsAndDisplaySummaryCoroutine(PvPAttackResult result)
	{
		InputManager inputManager = ManagerCollection.Get<InputManager>();
		// Input is blocked from the one-second pause until the results popup has loaded.
		inputManager.DisableSystem(InputBlockFlags.RaidResults);

		yield return new WaitForSeconds(1.0f);

		ChangeState(State.DisplayingRaidResults);

		PVPResultPlayerPopulator.Result localResultSet;
		PVPResultPlayerPopulator.Result remoteResultSet;
		result.GetPlayerResults(out localResultSet, out remoteResultSet);

		// A strict comparison, so a tied score is recorded as a loss in the lifetime stats.
		ManagerCollection.Get<LifetimeStats>().OnPVPRaidComplete(localResultSet.Score > remoteResultSet.Score);

		yield return StartCoroutine(ManagerCollection.Get<SceneTransitionManager>().LoadPopupAysnc(PopupType.PvPAttackResults));

		inputManager.EnableSystem(InputBlockFlags.RaidResults);

		AttackResultsPopup popup = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<AttackResultsPopup>();

		if (popup != null)
		{
			popup.Populate(localResultSet, remoteResultSet);
			yield return popup.WaitForClose();
		}

		// Read after the popup closes; m_selectedOpponent is cleared only after this coroutine
		// returns to EndResultsCoroutine.
		long opponentId = m_selectedOpponent.id;

		yield return StartCoroutine(ManagerCollection.Get<LeaderboardEventManager>().SubmitAttackResultCoroutine(m_eventId, opponentId,
			result.AttackScore,
		    result.AttackerPowerLevel,
		    result.DefenderPowerLevel,
		    result.AttackerCasualties,
		    result.DefenderCasualties,
		    result.TotalAttackers,
		    result.TotalDefenders,
			result.Location,
			result.AttackerMonsterID));
	}

	LeaderboardEntry CreateLeaderboardEntryForBot(PVPRaidBotDefinition bot, List<Character> raiders)
	{
		// Bot entries always have the Easy type. A null name key falls back to a fixed default
		// key, and the key is translated before use.
		var entry = new LeaderboardEntry(0, 0, string.Empty, 0, 1);

		const string defaultPlayerName = "John";
		string nameKey = bot.PlayerNameKey ?? defaultPlayerName;
		entry.alias = Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(nameKey);
		entry.rank = bot.LeaderboardRank;
		entry.bot_type = BotType.Easy;

		GenerateUserDataForBot(entry, raiders, bot);

		return entry;
	}

	/// <summary>
	/// Entries that have no user data or are not real get generated data and are always kept. Real
	/// entries are kept only if their monsters pass validation, and GoRaiding drops the others.
	/// </summary>
	bool MassageUserData(LeaderboardEntry match, List<Character> raiders)
	{
		bool valid = false;
		if (match.u == null || match.bot_type != BotType.Real)
		{
			GenerateUserDataForBot(match, raiders);
			valid = true;
		}
		else if (match.u != null)
		{
			valid = ManagerCollection.Get<CharacterManager>().MonstersAreValid(match.u);
		}

		return valid;
	}

	void TouchUpUserData(LeaderboardEntry match, List<Character> raiders)
	{
		// Pads the opponent's loc grid to MaxGeneratorGroups groups of MaxGeneratorsPerGroup
		// rooms. With 3 groups, 4 rooms and loc [[0,2]], the result is
		// [[1,2,1,1],[1,1,1,1],[1,1,1,1]]. A group that already has enough rooms is kept
		// unchanged, so its levels are not raised to 1.
		var currencyManager = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>();
		int numGroups = currencyManager.MaxGeneratorGroups;
		int maxRooms = currencyManager.MaxGeneratorsPerGroup;

		const int minRoomLevel = 1;

		AppServer.UserState user = match.u;

		// Ensure groups exist for all environments

		int[][] fullLocList;

		// A null loc counts as zero groups. When there are already enough groups, the existing
		// array is reused and written in place.
		int userLocGroupsCount = user.loc == null ? 0 : user.loc.Length;
		if (userLocGroupsCount < numGroups)
		{
			fullLocList = new int[numGroups][];
		}
		else
		{
			fullLocList = user.loc;
		}

		// Ensure existing environments are filled in correctly

		for (int g = 0; g < userLocGroupsCount; ++g)
		{
			var groupRooms = user.loc[g];

			// A null group counts as empty and is replaced by a group of level-1 rooms.
			int numRoomsInGroup = groupRooms == null ? 0 : groupRooms.Length;
			if (numRoomsInGroup < maxRooms)
			{
				var fullRoomsList = new int[maxRooms];
				for (int r = 0; r < numRoomsInGroup; ++r)
				{
					fullRoomsList[r] = Mathf.Max(groupRooms[r], minRoomLevel); // Must be at least level 1
				}
				for (int r = numRoomsInGroup; r < maxRooms; ++r)
				{
					fullRoomsList[r] = minRoomLevel;
				}
				groupRooms = fullRoomsList;
			}

			fullLocList[g] = groupRooms;
		}

		// Add in environments for locations which weren't given

		for (int n = userLocGroupsCount; n < numGroups; ++n)
		{
			var roomLevels = new int[maxRooms];
			for (int r = 0; r < maxRooms; ++r)
			{
				roomLevels[r] = minRoomLevel;
			}

			fullLocList[n] = roomLevels;
		}

		user.loc = fullLocList;
	}

	void ModifyDefenderLevels(int localPlayerTier)
	{
		// Raises the levels of the loaded opponent defenders, so it must run after the remote
		// dungeon is loaded.
		if (m_levelOffsetData == null)
		{
			return;
		}

		// tier 0 === unranked, pretend you are in the lowest tier
		int tier = localPlayerTier;
        if(tier <= 0)
        {
            tier = 4;
        }

		PVPDefenseLevelOffsetDefinition definition = null;

		// Take the last entry whose PvP tier is greater than or equal to the provided tier
		for (int i = 0; i < m_levelOffsetData.Count; ++i)
		{
			var entry = m_levelOffsetData[i];
			if (entry.PvPTier >= tier)
			{
				definition = entry;
			}
		}

		// No qualifying entry means no boost is applied.
		if (definition == null)
		{
			return;
		}

		// Opponents are always loaded into this setup
		var defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
		var defenseSetup = defenseSetupManager.GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);
		List<Defender> defenders = defenseSetup.Defenders;

		for (int i = 0; i < defenders.Count; ++i)
		{
			Defender def = defenders[i];

			int boost = 0;

			// Any rarity other than these three keeps a boost of 0.
			switch (def.Definition.Rarity)
			{
				case Rarity.Common:
					boost = definition.DefenseLevelOffsetCommon;
					break;

				case Rarity.Rare:
					boost = definition.DefenseLevelOffsetRare;
					break;

				case Rarity.Epic:
					boost = definition.DefenseLevelOffsetEpic;
					break;
			}

			DKCLog.Debug("Boosting defender level for {0}. Base level is {1}, bossting by +{2}", def.ToString(), def.Level, boost);

			def.SetLevel(def.Level + boost);
		}
	}

	public void GenerateUserDataForBot(LeaderboardEntry match, List<Character> raiders, PVPRaidBotDefinition botDef = null)
	{
		// The numeric value of the bot type sets the difficulty. Real is treated as Medium, and
		// the user's level is raised to at least that value.
		BotType botType = match.bot_type;
		if (botType == BotType.Real)
		{
			botType = BotType.Medium;
		}

		float baseLevel = (float)botType;
		baseLevel *= baseLevel;

		// A new UserState is created when the entry has none; it is attached to the entry only at
		// the end of this method.
		AppServer.UserState user = match.u ?? new AppServer.UserState();
		user.level = Mathf.Max((int)botType, user.level);

		var currencyManager = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>();
		int worldCount = currencyManager.MaxGeneratorGroups;
		int roomsPerWorldCount = currencyManager.MaxGeneratorsPerGroup;

		// Monster data

		float averageMonsterPower = 0;
		// Average level of the attackers: levels 4, 6 and 8 give 6.
		for (int i = 0; i < raiders.Count; ++i)
		{
			averageMonsterPower += raiders[i].Level;
		}
		averageMonsterPower /= raiders.Count;

		int localDefenderCount = ManagerCollection.Get<CharacterManager>().OwnedDefendersCount();
		// Owned defenders spread over the worlds, rounded up: 10 defenders over 3 worlds give 4.
		int localDefenderAvgWorldCount = Mathf.CeilToInt((float)localDefenderCount / worldCount);

		int monsterMin = 0;
		int monsterMax = 0;
		int monsterOffsetMin = 0;
		int monsterOffsetMax = 0;
		// Easy gets 1 up to about one world's share, Medium at least 4, and Hard or above 7 to 8.
		// Integer Random.Range excludes the maximum, so min 1 and max 4 give 1 to 3, and equal
		// bounds give the minimum.
		if (botType == BotType.Easy)
		{
			monsterMin = 1;
			monsterMax = Mathf.Max(localDefenderAvgWorldCount, 1);
			monsterOffsetMin = -2;
			monsterOffsetMax = 0;
		}
		else if (botType == BotType.Medium)
		{
			monsterMin = Mathf.Max(localDefenderAvgWorldCount - 1, 4);
			monsterMax = Mathf.Max(localDefenderAvgWorldCount + 1, monsterMin);
			monsterOffsetMin = -2;
			monsterOffsetMax = 0;
		}
		else if (botType >= BotType.Hard)
		{
			monsterMin = 7;
			monsterMax = 8;
			monsterOffsetMin = -1;
			monsterOffsetMax = 4;
		}

		{
			// Every room level is reset to 1, overwriting any grid the entry already had.
			user.loc = new int[worldCount][];
			for (int g = 0; g < worldCount; ++g)
			{
				user.loc[g] = new int[roomsPerWorldCount];
				for (int r = 0; r < roomsPerWorldCount; ++r)
				{
					// min possible level of defender. also note this is newb-friendly and defenders may be +1 level
					user.loc[g][r] = 1;
				}
			}
		}

		// With a bot definition, all defenders go into one random world, and each one's room is
		// its index in the definition. Entries with an empty ID or a level of 0 or less are
		// skipped but still use up their room index.
		if (botDef != null)
		{
			int chosenLoc = UnityEngine.Random.Range(0, worldCount);
			user.dloc = chosenLoc;

			user.mon = new List<AppServer.Monster>(botDef.Defenders.Count);
			for (int m = 0; m < botDef.Defenders.Count; ++m)
			{
				PVPRaidBotDefinition.BotCharacterDefinition botChar = botDef.Defenders[m];

				if (!string.IsNullOrEmpty(botChar.ID) && botChar.Level > 0)
				{
					var appMonster = new AppServer.Monster();
					appMonster.id = botChar.ID;
					appMonster.lvl = botChar.Level;
					appMonster.loc = chosenLoc;
					appMonster.rm = m;

					user.mon.Add(appMonster);
				}
			}
		}
		else
		{
			// The defenders should follow a similar pattern to the AI mobs when no defenders are provided.
			// It's not save to assume all defenders are available, so cull the list to just our owned characters.

			List<string> ownedDefenders = null;
			int numMonsters = 0;

			// Without a definition, the pool is the player's own unlocked monsters, shuffled, so
			// each defender uses a different ID.
			var allMonsters = ManagerCollection.Get<CharacterManager>().GetUnlockedMonsters();
			ownedDefenders = new List<string>(allMonsters.Count);

			for (int i = 0; i < allMonsters.Count; ++i)
			{
				ownedDefenders.Add(allMonsters[i].ID);
			}

			// Shuffle the defenders

			ArrayExtensions.Shuffle(ownedDefenders);

			// Work out how many to use

			int tempMonsterMin = Mathf.Min(monsterMin, roomsPerWorldCount);
			// The count is capped by the rooms per world. The loop below also stops adding once
			// the pool runs out, so there may be fewer defenders than numMonsters.
			int tempMonsterMax = Mathf.Min(monsterMax, roomsPerWorldCount);
			numMonsters = UnityEngine.Random.Range(tempMonsterMin, tempMonsterMax);

			// Record the defender setup

			user.mon = new List<AppServer.Monster>(numMonsters);

			int chosenLoc = UnityEngine.Random.Range(0, worldCount);
			user.dloc = chosenLoc;

			int[] shuffledRoomIndexes = new int[roomsPerWorldCount];

			for (int i = 0; i < roomsPerWorldCount; ++i)
			{
				shuffledRoomIndexes[i] = i;
			}

			// Shuffle all, but not the first one as that would start too closely with the dungeon core.
			ArrayExtensions.Shuffle(shuffledRoomIndexes, 1, roomsPerWorldCount - 1);

			for (int w = 0; w < numMonsters; ++w)
			{
				if (user.mon.Count < ownedDefenders.Count)
				{
					// For Easy and Medium, the offset is -2 or -1; an average of 6 with -2 gives
					// level 4. Levels never go below 1.
					int level = Mathf.Max(Mathf.RoundToInt(averageMonsterPower + UnityEngine.Random.Range(monsterOffsetMin, monsterOffsetMax)), 1);
					var defender = new AppServer.Monster();
					defender.id = ownedDefenders[user.mon.Count];
					defender.lvl = level;
					defender.loc = chosenLoc;
					defender.rm = shuffledRoomIndexes[w];

					user.mon.Add(defender);
				}
			}
		}

		// Artifact data

		List<Artifact> ownedArtifacts = ManagerCollection.Get<ArtifactManager>().OwnedArtifacts;
		// The artifact count and levels follow the player's owned artifacts: their average level
		// is used, and it stays 0 when none are owned.
		int numArtifacts = ownedArtifacts.Count;

		List<Artifact> possibleArtifacts = new List<Artifact>(ManagerCollection.Get<ArtifactManager>().Artifacts.Count);
		possibleArtifacts.AddRange(ManagerCollection.Get<ArtifactManager>().Artifacts);
		ArrayExtensions.Shuffle(possibleArtifacts);

		float artifactAveragePower = 0;
		if (numArtifacts > 0)
		{
			for (int i = 0; i < numArtifacts; ++i)
			{
				artifactAveragePower += ownedArtifacts[i].Level;
			}
			artifactAveragePower /= numArtifacts;
		}

		// Pick a min and max num. It will be up to the engine to sort out whether they are valid or not.
		int chosenArtifactCount = 0;

		int tempArtifactMin = 0;
		int tempArtifactMax = 0;
		int tempArtifactMinOffset = 0;
		int tempArtifactMaxOffset = 0;

		// With 5 owned artifacts, Medium picks 2 to 4 artifacts, Easy 0 to 1, and Hard 5 to 9,
		// before the cap to the number of available artifacts.
		if (botType == BotType.Easy)
		{
			tempArtifactMin = 0;
			tempArtifactMax = Mathf.Max(0, numArtifacts - 3);
			tempArtifactMinOffset = -2;
			tempArtifactMaxOffset = 0;
		}
		else if (botType == BotType.Medium)
		{
			tempArtifactMin = Mathf.Max(0, numArtifacts - 3);
			tempArtifactMax = Mathf.Max(0, numArtifacts);
			tempArtifactMinOffset = -2;
			tempArtifactMaxOffset = 1;
		}
		else if (botType >= BotType.Hard)
		{
			tempArtifactMin = numArtifacts;
			tempArtifactMax = numArtifacts + 5;
			tempArtifactMinOffset = -1;
			tempArtifactMaxOffset = 2;
		}

		chosenArtifactCount = UnityEngine.Random.Range(tempArtifactMin, tempArtifactMax);
		chosenArtifactCount = Mathf.Min(chosenArtifactCount, possibleArtifacts.Count);

		user.rel = new List<AppServer.Relic>(chosenArtifactCount);
		// The first N artifacts of the shuffled full list are taken, so no entry is picked twice.
		for (int i = 0; i < chosenArtifactCount; ++i)
		{
			int level = Mathf.Max(Mathf.RoundToInt(artifactAveragePower + UnityEngine.Random.Range(tempArtifactMinOffset, tempArtifactMaxOffset)), 1);

			var artifact = new AppServer.Relic();
			artifact.id = possibleArtifacts[i].Definition.ID;
			artifact.lvl = level;
			user.rel.Add(artifact);
		}

		// Attaching at the end also covers the case where a new UserState was created above.
		match.u = user;
	}

	/// <summary>
	/// Called just before StartPvPRaid, once the player has confirmed the match.
	/// </summary>
	void NotifyDefendersOfRaidStarted()
	{
		DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
		DefenseSetup defenseSetup = defenseSetupManager.GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);

		var defenders = defenseSetup.Defenders;
		for (int i = 0; i < defenders.Count; ++i)
		{
			Defender defender = defenders[i];
			defender.OnPvPSpawn();
		}
	}

	/// <summary>
	/// The only place m_state changes. Each change is logged and then passed to StateChanged
	/// listeners.
	/// </summary>
	void ChangeState(State newState)
	{
		m_state = newState;
		DKCLog.Log("** PVP step: " + m_state);

		OnStateChanged();
	}

	void OnStateChanged()
	{
		if (StateChanged != null)
		{
			StateChanged(m_state);
		}
	}

	/// <summary>
	/// Setting the index to the table size as well blocks the bot path by both of its conditions.
	/// </summary>
	public void SkipBots()
	{
		m_isBotsDone = true;

		if (m_botData != null)
		{
			m_introBotIndex = m_botData.Count;
		}
	}

	/// <summary>Loads the bot and defense level offset data.</summary>
	/// <param name="loader">Loader.</param>
	public void LoadData(IDataLoader loader)
	{
	    // Fills the bot and level-offset tables; either may stay null, which turns off intro bots
	    // or level boosts.
	    loader.Load("Data/PVPRaidBotDatabase", ref m_botData);
	    loader.Load("Data/PVPDefenseLevelOffsetDatabase", ref m_levelOffsetData);
	}

	/// <summary>
	/// The class name is used as this manager's identifier.
	/// </summary>
	public string Id { get { return GetType().Name; } }

	const string SAVE_KEY_BOT_INDEX = "PVPAttackRaidManager.IntroBotIndex";
	const string SAVE_KEY_BOTS_DONE = "PVPAttackRaidManager.IsBotsDone";

	/// <summary>
	/// Saves only intro bot progress; the raid state itself is not saved.
	/// </summary>
	public void SaveProfile()
	{
		KeyValueStorage.SetValue(SAVE_KEY_BOT_INDEX, m_introBotIndex);
		KeyValueStorage.SetValue(SAVE_KEY_BOTS_DONE, m_isBotsDone);
	}

	public void LoadProfile()
	{
		// A missing key reads as index 0, so a new profile starts with the first intro bot.
		m_introBotIndex = (int)KeyValueStorage.GetValue(SAVE_KEY_BOT_INDEX, 0);

		// Account for adjusting the PvP battles, if they've already done >= 3 battles don't bother showing the intro ones
		if (m_introBotIndex >= 3 && !KeyValueStorage.Contains(SAVE_KEY_BOTS_DONE))
		{
			m_isBotsDone = true;
		}
		else
		{
			// A missing done key reads as false.
			m_isBotsDone = (bool)KeyValueStorage.GetValue(SAVE_KEY_BOTS_DONE, false);
		}
	}

	public void PostLoadProfile()
	{
	}
}

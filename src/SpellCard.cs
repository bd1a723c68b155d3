/*
 * Tracks one player-owned spell card's lock state, level, duplicate count and new/seen flags, and
 * acts as the caster for the spell it builds from its definition at construction. State is read
 * from and written to a key-value record named from the definition ID, and the spell stores its
 * own values in that same record. Duplicates drive levelling: AddDuplicates adopts an unlocked
 * card or adds to its count, and LevelUp spends the current level's rarity-based cost. Level data
 * is fetched lazily from the manager's level database and scales health, damage and power.
 */
using System;
using MelriLor;
using MelriLor.Localisation;
using UnityEngine;
using MelriLor.Core.Storage;
using MelriLor.Core;
using System.Diagnostics;

/**
	A player owned spell card, created from a SpellCardDefinition.
*/
public class SpellCard : ISpellCaster, IProfileDelegate, ICollectable, ISpellLocation, IDataBasedUnit
{
	private SpellCardManager			m_manager;
	private SpellCardDefinition 		m_definition;					// present
	private SpellCardUnlockDefinition 	m_unlockDefinition;				// unlocking
	private SpellCardVisualDefinition 	m_visualsDefinition;
	/// <summary>
	/// Cache for GetLevelData, refetched whenever its Level no longer matches m_level.
	/// </summary>
	private SpellCardLevelDefinition 	m_levelData;
	private LockState 					m_lockState;
	private bool 						m_isNew;
	private bool 						m_hasSeenInCollection;
	private string 						m_profileKey; 					// persistence
	/// <summary>
	/// Duplicates held toward the next level; LevelUp subtracts the cost, so this is not a lifetime
	/// total (CalculateTotalDuplicatesAcquired rebuilds that).
	/// </summary>
	private int 						m_duplicates; 					// upgrading
	private int 						m_level;
	protected ISpell                    m_activeSpell;
	
	/// <summary>
	/// Subscribing throws NotSupportedException; unsubscribing does nothing.
	/// </summary>
	public event Action<DamageInfo> Hurt {
		add { throw new NotSupportedException(); }
		remove { }
	}

	public Action DuplicatesChanged;
	public Action NewStatusChanged;

    public ISpell ActiveSpell { get { return m_activeSpell; }}

	public SpellCard(SpellCardManager spellCardManager, SpellCardDefinition definition, SpellCardVisualDefinition visualsDefintion, SpellCardUnlockDefinition unlockDefinition, int level)
	{
		// Record key shared by LoadProfile and SaveProfile, formed from the "SPC-" prefix and the
		// definition ID.
		m_profileKey = string.Format("SPC-{0}", definition.ID);
		m_manager = spellCardManager;
		m_level = level;

		m_definition = definition;
		m_unlockDefinition = unlockDefinition;
		m_visualsDefinition = visualsDefintion;

		// The spell is created with this card as its caster.
		m_activeSpell = SpellFactory.CreateFromDefinitionID(this, m_definition.SpellID);
	}

	public SpellCardDefinition Definition 					{ get { return m_definition; }}
	public SpellCardVisualDefinition VisualDefinition 		{ get { return m_visualsDefinition; }}
	public bool IsUnlocked									{ get { return m_lockState > LockState.Locked; } }  // true for Unlocked and Owned
	public bool CanBeUnlocked								{ get { return m_lockState == LockState.Locked; } }
	public bool IsOwned 						            { get { return m_lockState == LockState.Owned; }}
	public int Duplicates 			                        { get { return m_duplicates; }}

    public bool IsNew                                       { get { return m_isNew; } }
    public bool HasSeenInCollection                         { get { return m_hasSeenInCollection; } }

	public int Level 										{ get { return m_level; }}
	public int MaxLevel										{ get { return m_definition.MaxLevel; }}

	public string Id										{ get { return m_definition.ID; }}

	public Rarity Rarity 									{ get { return m_definition.Rarity; }}
	
	public int FirstTimeWeight 								{ get { return m_unlockDefinition.FirstTimeWeight; }}
	public int Weight 										{ get { return m_unlockDefinition.Weight; }}
	
	public bool IsLimitedEdition 							{ get { return false; }}

	/// <summary>
	/// With no saved record the card becomes a locked level-1 card with no duplicates, and the
	/// spell's LoadProfile is not called; with a record, a missing Level key reads as 1.
	/// </summary>
	public void LoadProfile()
	{
		DictionaryValue value;
		if (KeyValueStorage.TryGetKeyValue(m_profileKey, out value))
		{
			m_lockState     	    = (LockState)value.Get<int>("LockState");
			m_duplicates    	    = value.Get<int>("Duplicates");
            m_isNew                 = value.Get<bool>("IsNew");
            m_hasSeenInCollection   = value.Get<bool>("HasSeenInCollection");
            m_level                 = value.Get<int>("Level", 1);

            m_activeSpell.LoadProfile(value);
		}
		else
		{
			m_lockState     	    = LockState.Locked;
			m_duplicates    	    = 0;
            m_isNew     	        = false;
            m_hasSeenInCollection   = false;
			m_level         	    = 1;
		}
	}

	/// <summary>
	/// Clears the record, writes the card fields, lets the spell add its own keys and only then
	/// calls FinishBulk, so the spell's values are written inside the same bulk session.
	/// </summary>
	public void SaveProfile()
	{
		DictionaryValue value = KeyValueStorage.GrabDictionary(m_profileKey);
		value.BulkClear();
		value.BulkSet("Level", Level);
		value.BulkSet("LockState", (int)m_lockState);
		value.BulkSet("Duplicates", m_duplicates);
        value.BulkSet("IsNew", m_isNew);
        value.BulkSet("HasSeenInCollection", m_hasSeenInCollection);

		m_activeSpell.SaveProfile(value);
		
		value.FinishBulk();
	}

	public void UpdateTime(double deltaTime)
	{
		m_activeSpell.UpdateTime(deltaTime);
	}

	public void AddTime (double deltaTime)
	{
	}

	public void PostLoadProfile()
	{
	}

	/// <summary>
	/// Sets Unlocked unconditionally, which lets AddDuplicates adopt the card.
	/// </summary>
	public void Unlock()
	{
		m_lockState = LockState.Unlocked;
	}

	/// <summary>
	/// Acts only when the card is not yet Owned. It marks the card new, notifies listeners, reports
	/// the acquisition to mission tracking and analytics, and queues a save. Duplicates are left
	/// alone; AddDuplicates sets them afterwards.
	/// </summary>
	public void Adopt()
	{
		if(m_lockState != LockState.Owned)
		{
			m_isNew     = true;
			m_lockState = LockState.Owned;
			if (NewStatusChanged != null)
            {
                NewStatusChanged();
            }

			ManagerCollection.Get<MissionManager>().Tracker.OnOwnNewICollectable(this);

			Singleton<Tracking>.Instance.OnSpellCardAcquired(this);
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	public int CalculateTotalDuplicatesAcquired()
	{
		if (m_manager == null)
		{
			Fabric.Crashlytics.Crashlytics.RecordCustomException("CalculateTotalDuplicatesAcquiredException", "Missing manager", new StackTrace());
		}
		if (m_manager.SpellCardLevelDatabase == null)
		{
			Fabric.Crashlytics.Crashlytics.RecordCustomException("CalculateTotalDuplicatesAcquiredException", "Missing database", new StackTrace());
		}

		// The duplicates reflects the total amount of duplicates acquired so far. So we can just work backwards
		// from the current level up until level 1, adding the cost for each. No need to lookup levels that
		// exceed our own.
		int duplicatesAcquired = Duplicates;


		// We don't care about the cost for our current level, since we have enough duplicates for that. Level
		// is one based so we check up until, but not including, our current level.
		int levelsToCheck = Mathf.Min(m_level, m_manager.SpellCardLevelDatabase.Count);
		// Example: a Common card at level 3 holding 2 duplicates, with next-level costs of 2 at
		// level 1 and 4 at level 2, loops i = 1 and 2 and returns 2 + 2 + 4 = 8. The Min with the
		// database Count keeps i within the database; a rarity outside the three cases adds
		// nothing.
		for (int i = 1; i < levelsToCheck; i++)
		{
			var level = m_manager.SpellCardLevelDatabase.GetDataForLevel(i);
			if (level == null)
			{
				Fabric.Crashlytics.Crashlytics.RecordCustomException("CalculateTotalDuplicatesAcquiredException", "Missing level data for index: " + i, new StackTrace());
			}

			switch (m_definition.Rarity)
			{
				case Rarity.Common:
					duplicatesAcquired += level.NextLevelCostCommon;
					break;
				case Rarity.Rare:
					duplicatesAcquired += level.NextLevelCostRare;
					break;
				case Rarity.Epic:
					duplicatesAcquired += level.NextLevelCostEpic;
					break;
			}
		}

		return duplicatesAcquired;
	}

	/// <summary>
	/// Reads the current level's next-level cost for this card's rarity; a rarity other than
	/// Common, Rare or Epic leaves the result at -1.
	/// </summary>
	public int DuplicatesRequiredForNextLevel()
	{
		SpellCardLevelDefinition levelData = GetLevelData();
		int cost = -1;
		switch (m_definition.Rarity)
		{
			case Rarity.Common:
				cost = levelData.NextLevelCostCommon;
				break;
			case Rarity.Rare:
				cost = levelData.NextLevelCostRare;
				break;
			case Rarity.Epic:
				cost = levelData.NextLevelCostEpic;
				break;
		}

		return cost;
	}

	public bool CanLevelUp()
	{
		if (!IsLevelMaxed())
		{
			int cost = DuplicatesRequiredForNextLevel();

			if (m_duplicates >= cost)
			{
				return true;
			}
		}

		return false;
	}

	public void LevelUp()
	{
		if (CanLevelUp())
		{
			int cost = DuplicatesRequiredForNextLevel();
			// The cost is taken before m_level rises because DuplicatesRequiredForNextLevel reads
			// the current level's data; raising the level first would charge the next level's
			// cost.
			m_duplicates -= cost;

			m_level++;
			if (DuplicatesChanged != null)
			{
				DuplicatesChanged();
			}
			
			// Called after m_level is raised so the recalculation sees the new level.
			m_activeSpell.RecalculateLevelMultipliers();

			m_manager.OnSpellCardPurchasedEvent(this, 1);
			ManagerCollection.Get<MissionManager>().Tracker.OnICollectableLevelUp(this, 1);
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	/// <summary>
	/// Locked cards ignore the call. On an Unlocked card the first duplicate becomes the card
	/// itself, so adding 3 adopts it and leaves 2 duplicates; an Owned card just adds quantity.
	/// </summary>
	public void AddDuplicates(int quantity)
	{
		if (m_lockState >= LockState.Unlocked)
		{
			if (m_lockState != LockState.Owned)
			{
				this.Adopt();

				// Adopting a spell card sets you to level 1, so subtract the 1'st duplicate.
				m_duplicates = (quantity - 1);
			}
			else
			{
				m_duplicates += quantity;
			}

			if (DuplicatesChanged != null)
			{
				DuplicatesChanged();
			}

			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	/// <summary>
	/// Clamps only from above: values over MaxLevel become MaxLevel, lower values are stored as
	/// given.
	/// </summary>
	public void SetLevel(int level)
	{
        m_level = Mathf.Min(level, MaxLevel);
    }

	/**
		Does not take account of duplicates.
	*/
	public bool IsLevelMaxed()
	{
		bool unlimitedLevel = (m_level >= MaxLevel);

		return unlimitedLevel;
	}

	public Teams Team {
		// Defender while the character manager reports being in the player's own dungeon,
		// otherwise Attacker.
		get { return ManagerCollection.Get<CharacterManager>().InOwnDungeon ? Teams.Defender : Teams.Attacker; }
	}

	public bool IsAllowedToCastSpells()
	{
		return true;
	}

	public bool ShouldAutoCastCastableSpells()
	{
		return false;
	}
	
	public bool IsAlive()
	{
		return true;
	}

	public int MaxHealth
	{
		get
		{
			var levelData = GetLevelData();
			// Base health times the level multiplier, floored; for example 100 × 1.5 gives 150.
			return Mathf.FloorToInt(m_definition.BaseSpellHealth * levelData.SpellHealthMultiplier);
		}
	}
	
	public void OnSpellCast(ISpell spell)
	{
	}

	public void OnSpellEffectApplied(OngoingEffect effect, ISpellTarget target)
	{
	}

    public int GenerateRandomUnmodifiedAttackDamage()
	{
        // Integer Random.Range excludes its upper bound, so the +1 makes the max reachable: min 8
        // and max 12 yield 8 to 12.
        return UnityEngine.Random.Range(DetermineMinDamage(), DetermineMaxDamage() + 1);
	}

	/// <summary>
	/// Uses the unscaled base when level data is missing; otherwise floors base times multiplier,
	/// so 10 × 1.25 gives 12.
	/// </summary>
	public int DetermineMinDamage()
	{
		int damage = m_definition.BaseSpellDamageMin;

		SpellCardLevelDefinition levelData = GetLevelData();
		if (levelData != null)
		{
			damage = Mathf.FloorToInt(m_definition.BaseSpellDamageMin * levelData.SpellDamageMinMultiplier);
		}

		return damage;
	}

	/// <summary>
	/// Same scheme as DetermineMinDamage, using the max base and the max multiplier.
	/// </summary>
	public int DetermineMaxDamage()
	{
		int damage = m_definition.BaseSpellDamageMax;

		SpellCardLevelDefinition levelData = GetLevelData();
		if (levelData != null)
		{
			damage = Mathf.FloorToInt(m_definition.BaseSpellDamageMax * levelData.SpellDamageMaxMultiplier);
		}

		return damage;
	}
	
 	public float ModifyAttackDamage(float baseDamage)
    {
		return baseDamage;
	}

	public float RoomPosition { get { return 0.0f; }}
	
	public int RoomIndex { get { return 0; }}
	
	public int EnvironmentIndex { get { return 0; }}

	/// <summary>
	/// Refetches only when nothing is cached or m_level has changed since the last fetch; after
	/// logging an error it can still return null, which the two damage methods handle by falling
	/// back to base values.
	/// </summary>
	public SpellCardLevelDefinition GetLevelData()
	{
		if (m_levelData == null || m_levelData.Level != m_level)
		{
			m_levelData = m_manager.SpellCardLevelDatabase.GetDataForLevel(m_level);
		}

		if (m_levelData == null)
		{
			DKCLog.Error("No level data for level "+m_level);
		}
		return m_levelData;
	}

	public override string ToString ()
	{
		return string.Format ("SpellCard {0}", Definition.ID);
	}

	public float DeterminePowerLevel()
	{
		SpellCardLevelDefinition levelData = GetLevelData();
		// Base power times the current level's multiplier, left unrounded.
		float powerLevel = m_definition.BasePowerLevel * levelData.PowerLevelMultiplier;

		return powerLevel;
	}

	public void CastSpell()
	{
		// Casts through the spell, then plays the attack sound.
		m_activeSpell.PlayerCast();
		ManagerCollection.Get<CollectionSoundManager>().PlaySound(CollectionAudioKey.Attack, this);
	}

	/// <summary>
	/// Only a card that is new and not yet seen changes; it stays new, so ClearNewFlag is still
	/// needed to drop the flag.
	/// </summary>
	public void MarkSeenInCollection()
	{
		if (!m_isNew || m_hasSeenInCollection)
		{
			return;
		}

		m_hasSeenInCollection = true;
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	/// <summary>
	/// Clearing also marks the card seen, so a later MarkSeenInCollection does nothing; listeners
	/// are notified only when the flag actually changes.
	/// </summary>
	public void ClearNewFlag()
	{
		if (m_isNew)
		{
			m_hasSeenInCollection = true;
			m_isNew = false;
			if (NewStatusChanged != null)
			{
				NewStatusChanged();
			}

			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}
}

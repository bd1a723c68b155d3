using System;
using UnityEngine;
using System.Collections.Generic;
using Clicker.Core;
using Object = UnityEngine.Object;


/// <summary>
/// This class represents all of the present spawning logic that occurs ingame
/// </summary>
public class PresentFactory : MonoBehaviour, IInitialised
{
    #region Save Strings

    /// <summary>How long until the next IVI may spawn.</summary>
    private static string IVIPresentSpawnTime = "PresentFactory.LastIviSpawn";
    /// <summary>Has the IVI Present ever been unlocked</summary>
    private static string IVIPresentUnlocked = "PresentFactory.IVIUnlocked";
    #endregion
    #region Inspector Variables
    /// <summary>The IVICourierPresent instance that basic presents will use as a template</summary>
    [SerializeField]
    private BasePresent m_iviCourierPresentTemplate;

    /// <summary>The CourierPrsent instance that basic presents will use as a template</summary>
	[SerializeField]
	private BasePresent m_courierPresentTemplate;

    /// <summary>Bounds max for the offset of present actual position. Does not affect other actions such as flying away </summary>
    [SerializeField]
    private float m_MaximumZOffset = 50.0f;
    /// <summary>Bounds max for the offset of present actual position. Does not affect other actions such as flying away </summary>
    [SerializeField]
    private float m_MaximumYOffset = -45.0f;
    /// <summary>Bounds min for the offset of present actual position. Does not affect other actions such as flying away </summary>
    [SerializeField]
    private float m_MinimumZOffset = -50.0f;
    /// <summary>Bounds min for the offset of present actual position. Does not affect other actions such as flying away </summary>
    [SerializeField]
	private float m_MinimumYOffset = -50.0f;
    /// <summary>Cache of game objects used to spawn presents</summary>
	[SerializeField]
	private PresentPool m_pool;
    /// <summary>The spell data for the present factory</summary>
	[SerializeField]
	private PresentFactoryIVIData m_iviSpellData;
    #endregion
    #region Members
    /// <summary>Database of all possible present definitions</summary>
	private PresentDatabase m_database;
    /// <summary>Database of spawning times for IVI and Basic presents</summary>
	private PresentSpawningDatabase m_spawningDatabase;
    /// <summary>The amount of time spent waiting to spawn another basic present</summary>
    private double m_basicSpawnDelta;
    /// <summary>End Delta time for the this basic present</summary>
    private double m_nextBasicSpawnDelta;
    /// <summary> The time at which this present is available to spawn again </summary>
    private DateTime m_nextIviSpawnTime;
    /// <summary>Whether the IVIUnlocked</summary>
    private bool m_iviUnlocked;
    /// <summary>Game area state for Courier present </summary>
    private IGameAreaState m_areaState;

    /// <summary>List of candidate definitions when picking a random one</summary>
    private List<PresentDefinition> m_definitionList = new List<PresentDefinition>();
    #endregion
    #region Properties
    /// <summary>Can the present Factory spawn any presnet</summary>
    public bool CanSpawnPresent { get { return CanSpawnBasicPresent || CanSpawnIVIPresent;} }
    /// <summary>Can the present Factory spawn a normal present</summary>
    public bool CanSpawnBasicPresent { get { return m_nextBasicSpawnDelta < m_basicSpawnDelta; } }
    /// <summary>Can the present factory spawn an IVI Present</summary>
    public bool CanSpawnIVIPresent
    {
        get
        {
            // All four must hold: the timer has passed, the IVI area is available, a video is
            // ready, and the internet is connected.
            return m_nextIviSpawnTime < DKCTime.UtcNow
                && ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.IVIPresents).IsAvailable
                && ManagerCollection.Get<AdvertisingManager>().CurrentVideoAvailability == AdvertisingManager.VideoAvailability.VideoReady
                && ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true);
        }
    }
    /// <summary>Getter for present definition database</summary>
    public PresentDatabase PresentDatabase {get { return m_database; } }
	#endregion

	#region Unity Functions
	
	/// <summary>Awake - Assign the state Basic Presents should generally spawn in</summary>
	private void Awake()
	{
		//by default we want this to be MAX time
		m_nextBasicSpawnDelta = double.MaxValue;
	}
	

    #endregion
    #region IInitialised

    /// <summary>Initialise the present factory (caching the basic present area state)</summary>
    public void Initialise()
    {
        // Must run before UpdateDelta, which reads this state every update.
        m_areaState = ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.BasicPresents);
    }

    /// <summary>Shutdown the present factory</summary>
    public void Shutdown() { }

    /// <summary>Unlock the ivi present on a game area transition</summary>
    private void AreaUnlock(IGameAreaState state)
    {
        // Runs on every area update but acts only when the IVI area becomes available. It then
        // unsubscribes itself, so the unlock happens once.
        if (state.GameArea == GameAreas.IVIPresents && state.IsAvailable)
        {
            // The TimeSpan takes whole seconds; the drawn value is truncated to an int.
            var delay = new TimeSpan(0, 0, (int)UnityEngine.Random.Range(m_spawningDatabase.IviPresentFirstSpawnTimeMin, m_spawningDatabase.IviPresentFirstSpawnTimeMax));
            var time = DateTime.UtcNow + delay;
            // Keeps whichever time is later, so an unlock never brings an already scheduled spawn
            // forward.
            if(time > m_nextIviSpawnTime)
            {
                m_nextIviSpawnTime = time;
            }
            ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated -= AreaUnlock;
            m_iviUnlocked = true;

            SaveProfile();
        }
    }

    #endregion
    #region Save/Load

    /// <summary>Loads the definitions and the presents database.</summary>
    public void LoadData(IDataLoader loader)
	{
		loader.Load("Data/PresentDatabase", ref m_database);
		loader.Load("Data/PresentSpawningDatabase", ref m_spawningDatabase);
	}

    /// <summary> Writes present spawn state to storage</summary>
    public void SaveProfile()
    {
        // Both values go to key-value storage, so the IVI schedule and unlock survive a restart.
        MelriLor.Core.Storage.KeyValueStorage.SetValue(IVIPresentSpawnTime, m_nextIviSpawnTime);
        MelriLor.Core.Storage.KeyValueStorage.SetValue(IVIPresentUnlocked, m_iviUnlocked);
    }

    /// <summary> Loads presents spawn state times</summary>
    public void LoadProfile()
    {
        var now = DateTime.UtcNow;
        // With no saved value the default equals now. That is not earlier than now, so the IVI
        // becomes eligible at once.
        var iviTime = (DateTime)MelriLor.Core.Storage.KeyValueStorage.GetValue(IVIPresentSpawnTime, now);
        // A saved time already in the past gets a fresh first-spawn delay rather than allowing an
        // immediate spawn.
        if(iviTime < now)
        {
            var delay = new TimeSpan(0, 0, (int)UnityEngine.Random.Range(m_spawningDatabase.IviPresentFirstSpawnTimeMin, m_spawningDatabase.IviPresentFirstSpawnTimeMax));
            iviTime = now + delay;
        }

        m_nextIviSpawnTime = iviTime;
        // Defaults to the current field value when no value was saved.
        m_iviUnlocked = (bool)MelriLor.Core.Storage.KeyValueStorage.GetValue(IVIPresentUnlocked, m_iviUnlocked);
        // The basic schedule is not saved. Every load draws a new first delay, which replaces the
        // MaxValue set in Awake.
        m_nextBasicSpawnDelta = UnityEngine.Random.Range(m_spawningDatabase.BasicPresentFirstSpawnTimeMin, m_spawningDatabase.BasicPresentFirstSpawnTimeMax);
    }

    /// <summary> Special call to run after game areas have all been loaded</summary>
    public void PostLoadProfile()
    {
        // Subscribes only while still locked, because AreaUnlock removes itself once it has fired.
        if (!m_iviUnlocked)
        {
            ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated += AreaUnlock;
        }
    }

    #endregion

    #region Update
    /// <summary>Handles the update logic for dropping a basic present.</summary>
    public void UpdateDelta(double deltaTime)
    {
        // The basic timer only advances while the basic present area is available.
        if(m_areaState.IsAvailable)
        {
            m_basicSpawnDelta += deltaTime;
        }
    }

    /// <summary> Spawns IVI presents in every unlocked environment, or refreshes the existing ones.</summary>
    public bool CreateIVIPresents(List<BasePresent> listToFill)
    {
        // When IVI presents already exist, their lifetimes are extended and the spawn timer is
        // left untouched.
        if(listToFill.Count > 0)
        {
            for(var i = 0; i < listToFill.Count; i++)
            {
                listToFill[i].ResetLifeTime();
            }
            return false;
        }

        var environmentsUnlocked = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().GeneratorGroupsUnlocked;

        // One lifetime is shared by every environment, so all IVI presents in this batch expire
        // together.
        var lifetime = UnityEngine.Random.Range(m_spawningDatabase.IviPresentLifetimeMin, m_spawningDatabase.IviPresentLifetimeMax);

        for(var j = 0; j < environmentsUnlocked; j++)
        {
            // Environments under a raid get no present. The timer below is still reset even if
            // every environment was skipped.
            if (ManagerCollection.Get<RaidManager>().EnvironmentIsBeingRaided(j))
            {
                continue;
            }
            var present = SpawnPresent(PresentDefinition.Type.Ivi, j, true, lifetime);
            listToFill.Add(present);
        }
        // The timer is reset only when a new batch is created.
        ResetIVISpawnTime();
        return true;
    }
    private void ResetIVISpawnTime()
    {
        var delay = (int)UnityEngine.Random.Range(m_spawningDatabase.IviPresentSpawnTimeMin, m_spawningDatabase.IviPresentSpawnTimeMax);
        // Saved immediately so the delay still applies after a restart.
        m_nextIviSpawnTime = DateTime.UtcNow + new TimeSpan(0, 0, delay);
        SaveProfile();
    }

    /// <summary>Update for spawning a basic present.</summary>
    public BasePresent CreateBasicPresent(int environment)
    {
        var present = SpawnPresent(PresentDefinition.Type.Basic, environment, true);
        // The counter restarts from zero. For example, a drawn delay of 30 lets the next basic
        // present spawn once more than 30 seconds have accumulated.
        m_basicSpawnDelta = 0.0d;
        m_nextBasicSpawnDelta = UnityEngine.Random.Range(m_spawningDatabase.BasicPresentSpawnTimeMin, m_spawningDatabase.BasicPresentSpawnTimeMax);
        return present;
    }
    #endregion

    #region Initialization

    /// <summary>Initialize a present using the provided present type.</summary>
    public void InitializeNewPresent(BasePresent present, PresentDefinition.Type presentType)
    {
        if(presentType == PresentDefinition.Type.Basic)
        {
            var definition = RandomDefinition(presentType);
            present.Initialize(definition);
        }
        else if(presentType == PresentDefinition.Type.Ivi)
        {
            // Every Ivi definition is applied in turn, so the last one in the database is the one
            // that stays.
            for (var i = 0; i < m_database.Count; i++)
            {
                if (m_database[i].PresentType == presentType)
                {
                    present.Initialize(m_database[i]);
                }
            }
        }
    }

    /// <summary>Selects a random definition using the provided present type.</summary>
    public PresentDefinition RandomDefinition(PresentDefinition.Type presentType, int slot = -1, PresentDefinition exclude = null)
    {
        // Weighted pick. With weights 1 and 3 the total is 4, and a draw of 2.5 selects the
        // second. When no definition qualifies, null is returned.
        var totalWeight = 0.0f;
        // The list is a shared buffer, cleared on every call, so callers must not keep it.
        m_definitionList.Clear();

        for(var i = 0; i < m_database.Count; i++)
        {
            if(m_database[i].PresentType == presentType)
            {
                //if any slot, or the slot is correct, and the definition isnt the one already on the environment then process it as a possibility
                if (m_database[i].Slot == 0 || (m_database[i].Slot == slot && m_database[i] != exclude))
                {
                    //all basic courier presents are valid
					if (MeetsSpellConditions (m_database[i].IVISpellID))
					{
						m_definitionList.Add (m_database [i]);
						totalWeight += m_database [i].SpawnWeight;
					}
                }
            }
        }

        var sumOfWeight = 0.0f;
        var spawnChance = UnityEngine.Random.Range(0.0f, totalWeight);

        for(var j = 0; j < m_definitionList.Count; j++)
        {
            sumOfWeight += m_definitionList[j].SpawnWeight;
            if (spawnChance < sumOfWeight)
            {
                return m_definitionList[j];
            }
        }

        return null;
    }

    /// <summary>Checks if spell is in required spell list, if it is make sure condtions are correct for that spell id</summary>
    private bool MeetsSpellConditions(string iviSpellID)
    {
        // The first condition whose spell ID matches decides the result. Spells with no listed
        // condition always pass.
        for(var i = 0; i < m_iviSpellData.Conditions.Count; i++)
        {
            var condition = m_iviSpellData.Conditions[i];
            if(condition.SpellID == iviSpellID)
            {
                switch(condition.SpellCondition)
                {
                    case PresentFactoryIVIData.Condition.AuditRaidsUnlocked:
                        return ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.PvERaids).IsAvailable;
                    case PresentFactoryIVIData.Condition.PVPUnlocked:
                        return ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.PvPRaids).IsAvailable;
                }
            }
        }

        return true;
    }

    /// <summary>Spawns a present using the pooler and its a speified present type.</summary>
    public BasePresent SpawnPresent(PresentDefinition.Type presentType, int environment, bool startActive, float lifeSpan = -1.0f)
    {
        var environmentPresent = EnvironmentManager.EnvironmentPresent;
        if(environmentPresent == null)
        {
            DKCLog.Error("No Environment Present found");
            return null;
        }

        // Zero unlocked environments means there is nowhere to place a present.
        if (ManagerCollection.Get<CurrencyGeneratorManager>().GeneratorGroupsUnlocked == 0)
        {
            DKCLog.Error("No environments set!");
            return null;
        }

        BasePresent present = null;
        if (presentType == PresentDefinition.Type.Basic)
        {
            present = m_pool.Spawn(m_courierPresentTemplate,
                                   environmentPresent.PresentContainer, startActive);
            InitializeNewPresent(present, presentType);
            // A lifeSpan of -1 means draw a basic lifetime. The IVI path keeps whatever value was
            // passed in.
            if(lifeSpan == -1.0f)
            {
                lifeSpan = UnityEngine.Random.Range(m_spawningDatabase.BasicPresentLifetimeMin, m_spawningDatabase.BasicPresentLifetimeMax);
            }
        }
        else if(presentType == PresentDefinition.Type.Ivi)
        {
            present = m_pool.Spawn(m_iviCourierPresentTemplate,
                                   environmentPresent.PresentContainer, startActive);
            InitializeNewPresent(present, presentType);
        }
        else
        {
            DKCLog.Error("PresentManager: Unknown present type to spawn " + presentType);
            return null;
        }

        //need to work out which side we start on (50/50)
        var startLeft = UnityEngine.Random.Range(0, 100) < 50;
		//set location to either the LHS or RHS
		if(startLeft)
		{
			present.transform.position = environmentPresent.LeftSpawnLocation.position;
		}
		else
		{
			present.transform.position = environmentPresent.RightSpawnLocation.position;
        }

        //offset position plus or minus in both the Y and Z directions
        var offsetY = UnityEngine.Random.Range(m_MinimumYOffset, m_MaximumYOffset + 1.0f);
        var offsetZ = UnityEngine.Random.Range(m_MinimumZOffset, m_MaximumZOffset + 1.0f);
        present.transform.position += new Vector3(0, offsetY, offsetZ);
        // The third argument is true when the present spawned at the right spawn point.
        present.ResetPresent(lifeSpan, environment, !startLeft);
        return present;
    }

    #endregion
    #region Deconstruction

    /// <summary> Destroys a present back into the factories pool </summary>
    public void DestroyPresent(BasePresent present)
    {
        m_pool.Despawn(present);
    }

    /// <summary>Notifies the present factory that the IVI was successfully watched</summary>
    public void OnIVIWatched()
    {
        // The post-watch delay is truncated to whole seconds and saved at once.
        var delay = (int)m_spawningDatabase.IviPresentPostWatchSpawnDelay;
        m_nextIviSpawnTime = DateTime.UtcNow + new TimeSpan(0, 0, delay);
        SaveProfile();
    }
    #endregion

}

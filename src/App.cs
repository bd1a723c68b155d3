using System;
using System.Collections;
using System.Collections.Generic;
using Clicker.Core;
using MelriLor.Advertising;
using MelriLor.Analytics;
using MelriLor.AppsFlyerCore;
using MelriLor.Core.Storage;
using MelriLor.Notifications.Component;
using UnityEngine;

/// <summary>
/// The game's start: creates every manager on its own GameObject, then runs the load steps
/// (data, profile, initialisation) and starts the update loop.
/// </summary>
public class App : MonoBehaviour, IProfileDelegate
{
    public enum LoadStep
    {
        None,
        CreateManagers,
        LoadData,
        LoadProfile,
        Initialise,
        Complete
    }

    private const string LastSeenKey = "App.LastSeen";

    /// <summary>
    /// The managers App makes, in the order they load.
    /// </summary>
    private static readonly Type[] s_managerTypes =
    {
        typeof(UpdatableManager),
        typeof(MelriLor.Core.Application),
        typeof(Profile),
        typeof(RemoteSettingsManager),
        typeof(CreditsManager),
        typeof(CurrencyGeneratorManager),
        typeof(EnvironmentManager),
        typeof(GameAreaManager),
        typeof(EnvironmentTransitionAnimator),
        typeof(SwipeController),
        typeof(SpellVisualsManager),
        typeof(RemoteConfigManager),
        typeof(OnlineServiceManager),
        typeof(Analytics),
        typeof(AppsFlyerMelriLorCallbacks),
        typeof(LocalNotificationsComponent),
        typeof(PushNotificationsComponent),
        typeof(NotificationsManager),
        typeof(SessionTracking),
        typeof(MelriLor.Localisation.Localisation),
        typeof(MelriLor.Localisation.LocalisationCultureInfo),
        typeof(MelriLor.Localisation.LocalisationImage),
        typeof(MelriLor.Localisation.LocalisationMaterial),
        typeof(InputManager),
        typeof(FullScreenDarkenator),
        typeof(HitAreaRegistry),
        typeof(Cameras),
        typeof(UserInterfaceManager),
        typeof(SceneTransitionManager),
        typeof(BackButtonManager),
        typeof(RestrictionsManager),
        typeof(AdvertisingManager),
        typeof(DatabaseManager),
        typeof(EnergyManager),
        typeof(StarManager),
        typeof(InboxManager),
        typeof(DailyLoginManager),
        typeof(LifetimeStats),
        typeof(SecurityScoreManager),
        typeof(MelriLor.Store.StoreManager),
        typeof(PurchaseManager),
        typeof(SubscriptionManager),
        typeof(MonthlyCardManager),
        typeof(MonthlyGemCardManager),
        typeof(MonthlyInvestmentManager),
        typeof(InvestorManager),
        typeof(SuperChargerManager),
        typeof(CharacterEffectManager),
        typeof(CharacterManager),
        typeof(SpellCardManager),
        typeof(TrapManager),
        typeof(ArtifactManager),
        typeof(DefenseSetupManager),
        typeof(CollectableVisualsManager),
        typeof(PlayerLevel),
        typeof(SocialShareManager),
        typeof(DKCShareManager),
        typeof(DKCCloudSaveHelper),
        typeof(AudioManager),
        typeof(SoundManager),
        typeof(CollectionSoundManager),
        typeof(MusicController),
        typeof(MusicManager),
        typeof(ChestManager),
        typeof(RewardManager),
        typeof(ChestRewardManager),
        typeof(TutorialManager),
        typeof(TutorialViewReferences),
        typeof(MissionManager),
        typeof(AchievementManager),
        typeof(DebugMenuTrigger),
        typeof(RaidChestManager),
        typeof(LimitedTimeOfferManager),
        typeof(FomoStoreManager),
        typeof(PrestigeManager),
        typeof(TrophyManager),
        typeof(RaidManager),
        typeof(AuditManager),
        typeof(PresentManager),
        typeof(TapDamageManager),
        typeof(DamageNumberUI.DamageNumbersManager),
        typeof(LeaderboardEventManager),
        typeof(PVPAttackRaidManager),
        typeof(Tracking),
    };

    private readonly List<object> m_managers = new List<object>();
    private double m_lastSeenTimestamp;
    private DateTime m_focusLostTime;

    public static LoadStep CurrentLoadStep { get; private set; }

    /// <summary>
    /// Whether the load steps are done and the game runs.
    /// </summary>
    public static bool HasInitialized
    {
        get { return CurrentLoadStep == LoadStep.Complete; }
    }

    public static OnlineServiceManager OnlineServiceManager
    {
        get { return Get<OnlineServiceManager>(); }
    }

    /// <summary>
    /// The player's backend id as last saved; the game server knows the player by it.
    /// </summary>
    public static long LoadedPCubedID
    {
        get { return AppServer.PCubedLoginRequest.LoadPCubedId(); }
    }

    public static SceneTransitionManager SceneManager
    {
        get { return Get<SceneTransitionManager>(); }
    }

    public static RaidManager RaidManager
    {
        get { return Get<RaidManager>(); }
    }

    public static PresentManager PresentManager
    {
        get { return Get<PresentManager>(); }
    }

    public static SoundManager SoundManager
    {
        get { return Get<SoundManager>(); }
    }

    public static ChestManager ChestManager
    {
        get { return Get<ChestManager>(); }
    }

    public static T Get<T>()
    {
        return ManagerCollection.Get<T>();
    }

    void Awake()
    {
        CurrentLoadStep = LoadStep.None;
        ManagerCollection.Clear();
        ManagerCollection.Register(this);
    }

    IEnumerator Start()
    {
        SetLoadStep(LoadStep.CreateManagers);
        PopupScenes.Register();
        StartAdvertising();
        for (int i = 0; i < s_managerTypes.Length; i++)
        {
            m_managers.Add(CreateManager(s_managerTypes[i]));
        }
        // The analytics providers, assets with their fields in Resources/Settings/<Type>.
        Get<Analytics>().Providers.Add(Resources.Load<AppsFlyerAnalyticsProvider>("Settings/AppsFlyerAnalyticsProvider"));
        yield return null;

        SetLoadStep(LoadStep.LoadData);
        var remoteConfigManager = Get<RemoteConfigManager>();
        yield return OnlineServiceManager.LoadRemoteConfig(remoteConfigManager);
        var loader = new RemoteConfigDataLoader(remoteConfigManager);
        foreach (var loadable in Managers<IDataLoadable>())
        {
            loadable.LoadData(loader);
        }
        yield return null;

        SetLoadStep(LoadStep.LoadProfile);
        var profile = Get<Profile>();
        profile.Register(this);
        foreach (var profileDelegate in Managers<IProfileDelegate>())
        {
            profile.Register(profileDelegate);
        }
        // Profile.Load runs the Initialise pass from App's PostLoadProfile, before the others'.
        profile.Load();
        var updatableManager = Get<UpdatableManager>();
        foreach (var updatable in Managers<IUpdatable>())
        {
            updatableManager.Register(updatable);
        }
        updatableManager.StartUpdating();
        if (m_lastSeenTimestamp > 0)
        {
            // App.LastSeen is in the server's time, which the first refresh syncs.
            var refresher = OnlineServiceManager.Refresher;
            yield return new WaitUntil(() => refresher.LastRefreshTime != default(DateTime));
            Get<SecurityScoreManager>().OnTimeTravel(DKCTime.ToDateTime(m_lastSeenTimestamp), DKCTime.UtcNow);
            updatableManager.AddTime(DKCTime.UtcNowTimestamp - m_lastSeenTimestamp);
        }
        SetLoadStep(LoadStep.Complete);
        // The bars show once the game has loaded, as over the dungeon when no popup is up.
        SceneManager.ToggleUI(SceneTransitionManager.UIState.ShowBothBars);
    }

    /// <summary>
    /// Makes a manager on a GameObject named after its type, with its serialized fields read from
    /// Resources/Settings/&lt;Type&gt; when that file exists, before it wakes. It is registered first,
    /// so the scene objects in its settings find it as they wake.
    /// </summary>
    static Component CreateManager(Type type)
    {
        var holder = new GameObject(type.Name);
        holder.SetActive(false);
        var manager = holder.AddComponent(type);
        ManagerCollection.Register(manager);
        var settings = Resources.Load<TextAsset>("Settings/" + type.Name);
        if (settings != null)
        {
            JsonUtility.FromJsonOverwrite(settings.text, manager);
        }
        holder.SetActive(true);
        return manager;
    }

    /// <summary>
    /// Sets up the ad providers of each platform: the WelsaNo provider on Android.
    /// </summary>
    static void StartAdvertising()
    {
        var providers = new PlatformSpecificCollection_Providers();
        providers.Android.Items.Add(ScriptableObject.CreateInstance<WelsaNoAdProvider>());
        Advertising.Initialise(providers);
    }

    IEnumerable<T> Managers<T>()
    {
        foreach (var manager in m_managers)
        {
            if (manager is T typed)
            {
                yield return typed;
            }
        }
    }

    static void SetLoadStep(LoadStep step)
    {
        CurrentLoadStep = step;
        DKCLog.Log("App load step: " + step);
    }

    /// <summary>
    /// Time spent in the background is paid to the updatables when focus returns.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            m_focusLostTime = DateTime.UtcNow;
        }
        else if (m_focusLostTime != default(DateTime) && CurrentLoadStep == LoadStep.Complete)
        {
            Get<UpdatableManager>().AddTime((DateTime.UtcNow - m_focusLostTime).TotalSeconds);
            m_focusLostTime = default(DateTime);
        }
    }

    /// <summary>
    /// Signs in to the online services again at once; the coroutine ends when that refresh is done.
    /// </summary>
    public static Coroutine AttemptReconnect()
    {
        App app = Get<App>();
        return app.StartCoroutine(app.Reconnect());
    }

    IEnumerator Reconnect()
    {
        var refresher = OnlineServiceManager.Refresher;
        DateTime lastRefresh = refresher.LastRefreshTime;
        OnlineServiceManager.RefreshServicesImmediately();
        yield return new WaitUntil(() => refresher.LastRefreshTime != lastRefresh);
    }

    /// <summary>
    /// Gives the crash reports the player's backend id.
    /// </summary>
    public static void SetPCubedIdTracker()
    {
        Fabric.Crashlytics.Crashlytics.SetUserIdentifier(AppServer.PCubedLoginRequest.LoadPCubedId().ToString());
    }

    public void SaveProfile()
    {
        KeyValueStorage.SetValue(LastSeenKey, DKCTime.UtcNowTimestamp);
    }

    public void LoadProfile()
    {
        m_lastSeenTimestamp = (double)KeyValueStorage.GetValue(LastSeenKey, 0.0);
    }

    /// <summary>
    /// App is the first delegate: the managers initialise once every profile part is loaded and
    /// before any PostLoadProfile casts the saved perks or tells listeners, with no frame between.
    /// </summary>
    public void PostLoadProfile()
    {
        SetLoadStep(LoadStep.Initialise);
        foreach (var initialised in Managers<IInitialised>())
        {
            initialised.Initialise();
        }
    }
}

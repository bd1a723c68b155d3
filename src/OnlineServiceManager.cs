using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using AppServer;
using MelriLor.Core;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;
using VALVANIA.Online;

/// <summary>
/// The game's online side: the backend's services (PCubed), the game server's RequestManager
/// (updated every frame) with the services that send through it, the remote config, and the
/// refresher that signs in and keeps them fresh. Requests are hashed with SHA-256. The game
/// server's user, events and PvP attacks are in OnlineServiceManager.Events.cs.
/// </summary>
public partial class OnlineServiceManager : MonoBehaviour, IInitialised, IRequestErrorHandler, IResponseHandler
{
    public enum OnlineState
    {
        Offline,
        Online
    }

    public event Action<bool> OnInternetStateChanged;

    [SerializeField] private NetworkLogLevel m_logLevel = NetworkLogLevel.Minimal;
    [SerializeField] private float m_requestTimeout = 15f;

    private readonly List<OnlineService> m_services = new List<OnlineService>();
    private PCubedManager m_pcubedManager;
    private RequestManager m_requestManager;
    private OnlineServiceRefresher m_refresher;
    private bool m_serverConnected;

    public OnlineState State { get; private set; }

    public OnlineServiceRefresher Refresher
    {
        get { return m_refresher; }
    }

    void Awake()
    {
        m_pcubedManager = new GameObject("PCubedManager").AddComponent<PCubedManager>();
        m_requestManager = new RequestManager(ConnectionConfig.FromSettings(), SHA256.Create(), SHA256.Create(), this, m_logLevel, m_requestTimeout, this);
        var userService = m_pcubedManager.GetService<MelriLor.PCubed.Services.UserService>();
        m_services.Add(new EventService());
        m_services.Add(new InboxService());
        AddGameServerServices();
        foreach (var service in m_services)
        {
            service.Initialise(m_requestManager, userService);
        }
        m_refresher = new OnlineServiceRefresher(this, m_pcubedManager);
        m_refresher.RefreshComplete += UpdateState;
    }

    void Update()
    {
        m_requestManager.UpdateRequests();
    }

    /// <summary>
    /// Fetches the remote config for App's data load; the tables it holds replace the shipped ones.
    /// </summary>
    public IEnumerator LoadRemoteConfig(RemoteConfigManager remoteConfigManager)
    {
        remoteConfigManager.Initialise(m_pcubedManager);
        yield return remoteConfigManager.UpdateRemoteConfig(false);
    }

    public void Initialise()
    {
        JoinEventManagers();
        StartCoroutine(m_refresher.Run());
    }

    /// <summary>
    /// What the game server adds to a refresh step (its login after the backend's, its events
    /// after the backend's), or null.
    /// </summary>
    public IEnumerator GameServerStep(OnlineServiceRefresher.RefreshStep step)
    {
        IEnumerator work = null;
        RefreshGameServer(step, ref work);
        return work;
    }

    // The game server's part, in OnlineServiceManager.Events.cs: it comes in with AppServer's
    // UserService, LeaderboardEventManager and PVPAttackRaidManager; until then these do nothing.
    partial void AddGameServerServices();
    partial void JoinEventManagers();
    partial void RefreshGameServer(OnlineServiceRefresher.RefreshStep step, ref IEnumerator work);

    public T GetService<T>() where T : OnlineService
    {
        foreach (var service in m_services)
        {
            if (service is T typed)
            {
                return typed;
            }
        }
        return null;
    }

    public T GetPCubedService<T>() where T : class
    {
        return m_pcubedManager.GetService<T>();
    }

    /// <summary>
    /// Whether the device reaches the internet; with backendToo, also whether the backend has a
    /// logged-in user.
    /// </summary>
    public bool IsInternetConnected(bool backendToo)
    {
        return UnityEngine.Application.internetReachability != NetworkReachability.NotReachable
            && (!backendToo || State == OnlineState.Online);
    }

    public bool IsPCubedConnected()
    {
        return GetPCubedService<MelriLor.PCubed.Services.UserService>().IsCurrentUserAuthenticated;
    }

    public bool IsDedicatedServerConnected()
    {
        return m_serverConnected;
    }

    public void RefreshServicesImmediately()
    {
        m_refresher.RefreshNow();
    }

    public void ConsiderRefreshingServices()
    {
        m_refresher.ConsiderRefresh();
    }

    /// <summary>
    /// Online once the backend has a logged-in user; listeners hear of each change.
    /// </summary>
    void UpdateState()
    {
        var state = IsPCubedConnected() ? OnlineState.Online : OnlineState.Offline;
        if (state == State)
        {
            return;
        }
        State = state;
        NetworkState.SetState(state == OnlineState.Online ? NetworkState.Status.Online : NetworkState.Status.Offline);
        if (OnInternetStateChanged != null)
        {
            OnInternetStateChanged(state == OnlineState.Online);
        }
    }

    /// <summary>
    /// Nothing is done before a request completes; HandleErrors looks at the outcome.
    /// </summary>
    public void OnResponseReceived(Request request)
    {
    }

    /// <summary>
    /// A request that got no answer from the server marks it unreachable; an answer marks it
    /// reachable.
    /// </summary>
    public void HandleErrors(Request request)
    {
        var status = request.Status;
        m_serverConnected = status.Error != AppServer.Error.TimeOut && (status.Error != AppServer.Error.UnknownError || status.HttpStatusCode > 0);
        if (status.Error == AppServer.Error.None)
        {
            return;
        }
        DKCLog.Warning("OnlineServiceManager | {0} failed: {1}", request.URL, status);
    }
}

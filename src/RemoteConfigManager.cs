using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Clicker.Core;
using MelriLor.Core;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;

/// <summary>
/// Sets the config version the service uses and waits for remote config downloads with a
/// five-second cap.
/// </summary>
public class RemoteConfigManager : MonoBehaviour
{
    public int ConfigVersion        { get { return m_remoteConfigVersion; } }
    public System.Action OnRemoteConfigsUpdated;

    // The PCubed services will use this to grab the latest config resources for this remote config version
    [SerializeField] private int m_remoteConfigVersion = 12;

    private PCubedManager m_pcubedManager;
    private bool m_waitingForRemoteConfigsToUpdate;

    public void Initialise(PCubedManager pcubedManager)
    {
        m_pcubedManager = pcubedManager;

        var service = m_pcubedManager.GetService<RemoteConfigService>();
        service.AppVersionForConfigs = m_remoteConfigVersion;
    }

    public void Shutdown()
    {
        var service = m_pcubedManager.GetService<RemoteConfigService>();
        service.UnloadPayloads();
    }

    /// <summary>
    /// Will fetch the latest config version from pcubedmanager and ask for the latest available config resources
    /// </summary>
    /// <param name="forceRefresh">If true we will ask for the latest config version regardless of time since last request, doing so to frequently sends lots of traffic to the server and uses more battery BE SURE YOU ARE DOING THIS INTENTIONALLY BEFORE USING TRUE</param>
    public IEnumerator UpdateRemoteConfig(bool forceRefresh)
    {
        DKCLog.Log("RemoteConfigLoading | UpdateRemoteConfig RemoteConfigVersion: " + m_remoteConfigVersion );
        var service         = m_pcubedManager.GetService<RemoteConfigService>();
        var request         = service.RequestLatestConfig(forceRefresh, RemoteConfigsUpdated);
        // Set before waiting so the callback clearing it during the request ends the wait below.
        m_waitingForRemoteConfigsToUpdate = true;
        yield return StartCoroutine(request.Wait());

        float timeSinceStarted = Time.timeSinceLevelLoad;

        // Stops waiting once the update callback has run or after five seconds, so a missing
        // callback cannot stall loading.
        yield return new WaitUntil(()=> !m_waitingForRemoteConfigsToUpdate || Time.timeSinceLevelLoad - timeSinceStarted > 5);

        float timeElapsed = Time.timeSinceLevelLoad - timeSinceStarted;

        DKCLog.Log("RemoteConfigLoading | DownloadingRemoteConfigRequest: " + timeElapsed + "s / " + 5f + "s");
    }

    /// <summary>
    /// Does not set the waiting flag first, so it only waits if an earlier update left the flag
    /// set.
    /// </summary>
    public IEnumerator GetCachedPayloads()
    {
        DKCLog.Log("RemoteConfigLoading | GetCachedPayloads RemoteConfigVersion: " + m_remoteConfigVersion );
        var service = m_pcubedManager.GetService<RemoteConfigService>();
        var request = service.DownloadConfigPayloads(RemoteConfigsUpdated);
        yield return StartCoroutine(request.Wait());

        float timeSinceStarted = Time.timeSinceLevelLoad;

        yield return new WaitUntil(()=> !m_waitingForRemoteConfigsToUpdate || Time.timeSinceLevelLoad - timeSinceStarted > 5);

        float timeElapsed = Time.timeSinceLevelLoad - timeSinceStarted;

        DKCLog.Log("RemoteConfigLoading | DownloadingRemoteConfigRequest: " + timeElapsed + "s / " + 5f + "s");
    }

    /// <summary>
    /// Runs on success and failure alike; listeners are told regardless of the result.
    /// </summary>
    private void RemoteConfigsUpdated(bool success)
    {
        m_waitingForRemoteConfigsToUpdate = false;

        if(OnRemoteConfigsUpdated != null)
            OnRemoteConfigsUpdated();
    }

    /// <summary>
    /// Given a resource name this will find the PCubedResource for that name and attempt to grab a <see cref="RemoteConfigResource"/> from it
    /// </summary>
    /// <param name="resourceName">Name of resource we are looking for</param>
    public RemoteConfigResource GetRemoteResource(string resourceName)
    {
        var service = m_pcubedManager.GetService<RemoteConfigService>();
        return service.GetResource(resourceName);
    }

    /// <summary>
    /// When we request remote configs, pcubed will download Asset bundles that contain our remote assets and when the request is done
    /// pcubed is hanging on to these asset bundles so we need a way to unload them once we are done using them to reduce memory overhead
    /// this will fetch a remote config resource and return the asset bundle we got and make sure that pcubed unloads the asset bundle so
    /// that we aren't hanging on to unused asset bundles.
    /// </summary>
    public AssetBundle GetRemoteAssetAndUnloadResource(string resourceName, bool showWarning = false)
    {
        var service = m_pcubedManager.GetService<RemoteConfigService>();
        var resource = service.GetResource(resourceName);

        if (resource == null || resource.Payload == null)
        {
            if (showWarning)
            {
                DKCLog.Warning("There is no remote asset with resource name: {0}", resourceName);
            } 
            return null;
        }
        // The bundle is taken only from a fully downloaded payload; the payload is unloaded
        // afterwards either way, so a second call for the same name finds no payload.
        var remoteConfig = resource.PayloadLoadedState == RemoteConfigResource.PayloadState.Downloaded ? DownloadHandlerAssetBundle.GetContent( resource.Payload ) : null;

        resource.UnloadPayload();

        if (remoteConfig == null)
        {
            DKCLog.Error("Failed to load remote asset with resource name: {0}", resourceName);
        }

        return remoteConfig;
    }
} 

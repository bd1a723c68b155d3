/*
 * Singleton that sets up the GetSocial SDK once the device is online, registers invite plugins for
 * "facebook" and "facebookmessenger", and sends shares through it. Awake subscribes to network
 * changes, so setup is tried again on every status change. The flag set only when Init succeeds
 * stops repeat setup, and DoShare refuses to send until that flag is set and providers exist.
 */
using System;
using System.Collections;
using GetSocialSdk.Core;
using MelriLor.Core;
using UnityEngine;

public sealed class SocialShareManager : Singleton<SocialShareManager>
{
    GetSocial m_getSocialPlugin;
    private bool m_pluginInitialised;
    private FacebookInvitePlugin m_fbInvitePlugin;

    public string[] ValidProviders
    {
        get
        {
            // Gives an empty array until the plugin has been assigned in InitialiseGetSocial.
            return m_getSocialPlugin != null ? m_getSocialPlugin.GetSupportedInviteProviders() : new string[]{};
        }
    }

    private void Awake()
    {
        NetworkState.NetworkStateChanged += OnNetworkStateChanged;
        InitialiseGetSocial();
    }

    private void OnNetworkStateChanged(NetworkState.Status status)

    {
        InitialiseGetSocial();
    }

    private void InitialiseGetSocial()
    {
        MelriLor.Core.Log.Debug("Started Initialising GetSocial");
        // Runs only when online and not yet successfully initialised, so a failed Init leaves the
        // flag false and the next network change tries again.
        if (NetworkState.CurrentState == NetworkState.Status.Online && !m_pluginInitialised)
        {
            m_getSocialPlugin = GetSocialSdk.Core.GetSocial.Instance;
            m_fbInvitePlugin = new FacebookInvitePlugin();
            m_getSocialPlugin.RegisterPlugin("facebook", m_fbInvitePlugin);
            m_getSocialPlugin.RegisterPlugin("facebookmessenger", new FacebookMessengerInvitePlugin());

            m_getSocialPlugin.Init(() => { GetSocialInitSuccessful(); },
                    () => { GetSocialInitFailed(); });
        }
        MelriLor.Core.Log.Debug("Finished Initialising GetSocial");
    }

    private void GetSocialInitSuccessful()
    {
        m_pluginInitialised = true;
        // The listener approves every user action by calling finalize(true).
        m_getSocialPlugin.SetOnUserPerformedActionListener(OnUserPerformedGetSocialAction);

        MelriLor.Core.Log.Debug("GetSocial initialization SUCCESS");
    }

    private void GetSocialInitFailed()
    {
        MelriLor.Core.Log.Debug("GetSocial initialization FAILED");
    }

    private void OnUserPerformedGetSocialAction(GetSocial.UserPerformedAction action, Action<bool> finalize)
    {
        finalize(true);
    }

    public bool CheckGetSocialAvailable()
    {
        // The && short-circuits, so the plugin is queried for providers only after online status
        // and a successful init are both confirmed.
        bool getSocialUsabled = NetworkState.CurrentState == NetworkState.Status.Online && m_pluginInitialised &&
                     m_getSocialPlugin.GetSupportedInviteProviders().Length > 0;
        return getSocialUsabled;
    }

    private bool ErrorCheckGetSocialAvailable()
    {
        return CheckGetSocialAvailable();
    }

    /// <summary>
    /// Coroutine that either stops at once or sends the invite in a single step without yielding.
    /// </summary>
    public IEnumerator DoShare(Texture2D texture, string provider, string subject, string message)
    {
        if (!ErrorCheckGetSocialAvailable())
        {
            MelriLor.Core.Log.Debug("GetSocial not available :`(");
            yield break;
        }

        byte[] data = null;
        // A null texture sends null image data.
        if (texture != null)
            data = texture.EncodeToPNG();

        // For any other provider, a message "Hi" becomes "Hi\n[APP_INVITE_URL]".
        if (provider != "facebookmessenger")
        {
            message = string.Format("{0}\n{1}", message, "[APP_INVITE_URL]"); //FACEBOOK MESSENGER DOESN'T ALLOW ADDING URLS
        }

        m_getSocialPlugin.InviteFriendsUsingProvider(provider, subject, message, data, null);
    }
}

// Stand-in for the GetSocial SDK (GetSocialSdk.Core). Init succeeds; the invite providers are the
// plugins the game registers. An invite is first put to the user-performed-action listener; when
// allowed, its image is written to a file under persistentDataPath/GetSocial (GetSocial's upload)
// and the invite goes to the provider's plugin, whose outcome is logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GetSocialSdk.Core
{
    /// <summary>
    /// Sends an invite through one provider; it reports back through one of the two callbacks.
    /// </summary>
    public interface IInvitePlugin
    {
        void InviteFriends(string subject, string text, byte[] image, Action onComplete, Action<string> onFailure);
    }

    public sealed class GetSocial
    {
        public enum UserPerformedAction
        {
            SendInvite
        }

        private static readonly GetSocial s_instance = new GetSocial();

        private readonly Dictionary<string, IInvitePlugin> m_plugins = new Dictionary<string, IInvitePlugin>();
        private Action<UserPerformedAction, Action<bool>> m_onUserPerformedAction;
        private bool m_initialised;

        public static GetSocial Instance
        {
            get { return s_instance; }
        }

        public void RegisterPlugin(string providerId, IInvitePlugin plugin)
        {
            m_plugins[providerId] = plugin;
        }

        public void Init(Action onSuccess, Action onFailure)
        {
            m_initialised = true;
            onSuccess();
        }

        public string[] GetSupportedInviteProviders()
        {
            return m_plugins.Keys.ToArray();
        }

        public void SetOnUserPerformedActionListener(Action<UserPerformedAction, Action<bool>> listener)
        {
            m_onUserPerformedAction = listener;
        }

        public void InviteFriendsUsingProvider(string provider, string subject, string text, byte[] image, IDictionary<string, string> referralData)
        {
            IInvitePlugin plugin;
            if (!m_initialised || !m_plugins.TryGetValue(provider, out plugin))
            {
                Debug.LogWarning("GetSocial: no invite provider " + provider);
                return;
            }

            Action<bool> finalize = allowed =>
            {
                if (!allowed)
                {
                    Debug.Log("GetSocial: invite through " + provider + " not allowed");
                    return;
                }
                if (image != null)
                {
                    string folder = Path.Combine(Application.persistentDataPath, "GetSocial");
                    Directory.CreateDirectory(folder);
                    string path = Path.Combine(folder, provider + "-" + DateTime.UtcNow.Ticks + ".png");
                    File.WriteAllBytes(path, image);
                    Debug.Log("GetSocial: invite image written to " + path);
                }
                plugin.InviteFriends(subject, text, image,
                    () => Debug.Log("GetSocial: invite sent through " + provider),
                    error => Debug.Log("GetSocial: invite through " + provider + " failed: " + error));
            };

            if (m_onUserPerformedAction != null)
            {
                m_onUserPerformedAction(UserPerformedAction.SendInvite, finalize);
            }
            else
            {
                finalize(true);
            }
        }
    }
}

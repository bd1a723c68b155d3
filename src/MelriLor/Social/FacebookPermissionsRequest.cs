/*
 * Requests Facebook read permissions and then reads back the granted set. Begin logs in with the
 * comma-separated list, and a login with no error triggers a Graph API query of me/permissions.
 * Whichever step ends the chain passes its result to Complete.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.Social
{
    public class FacebookPermissionsRequest : FacebookRequest
    {
        string m_permissionsRequested;

        public FacebookPermissionsRequest(string permissionsRequested, Action<FacebookRequest> onCompleteCallback = null)
            : base(RequestType.Permissions, onCompleteCallback)
        {
            m_permissionsRequested = permissionsRequested;
        }

        public List<string> PermissionsResult
        {
            get; private set;
        }

        override public void Begin()
        {
            base.Begin();

            // Split does not trim, so "email, user_friends" yields " user_friends" with a leading
            // space.
            var perms = new List<string>(m_permissionsRequested.Split(','));

            FB.LogInWithReadPermissions(perms, OnLoginFinished);
        }

        void OnLoginFinished(IResult result)
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                FB.API("/v2.0/me/permissions", HttpMethod.GET, OnPermissionsRequestFinished);
            }
            else
            {
                Complete(result);
            }
        }

        void OnPermissionsRequestFinished(IResult result)
        {
            Complete(result);
        }
    }
}

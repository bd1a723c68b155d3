/*
 * Sends a Facebook app request described by a FacebookAppRequestConfig, as a FacebookRequest of
 * type AppRequest. Begin picks the FB.AppRequest overload that matches the config's
 * AppRequestBehaviour and hands the SDK result to Complete when the callback arrives.
 */
using System;
using Facebook.Unity;
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.Social
{
    public class FacebookAppRequest : FacebookRequest
    {
        FacebookAppRequestConfig m_config;

        public FacebookAppRequest(FacebookAppRequestConfig config, Action<FacebookRequest> onCompleteCallback = null)
            : base(RequestType.AppRequest, onCompleteCallback)
        {
            m_config = config;
        }

        override public void Begin()
        {
            base.Begin();

            // Each case reads only the config fields that its constructor set. All three enum
            // values are handled, so every path makes exactly one SDK call.
            switch (m_config.AppRequestBehaviour)
            {
                case FacebookAppRequestConfig.AppRequestType.UnTyped:
                {
                    FB.AppRequest(m_config.Message, m_config.To, m_config.Filters, m_config.ExcludeIDs,
                        m_config.MaxRecipients, m_config.Data, m_config.FriendSelectorTitle, OnRequestFinished);
                    break;
                }

                case FacebookAppRequestConfig.AppRequestType.TypedWithTo:
                {
                    FB.AppRequest(m_config.Message, m_config.ActionType, m_config.ObjectId, m_config.To, m_config.Data,
                        m_config.FriendSelectorTitle, OnRequestFinished);
                    break;
                }

                case FacebookAppRequestConfig.AppRequestType.TypedWithFilters:
                {
                    FB.AppRequest(m_config.Message, m_config.ActionType, m_config.ObjectId, m_config.Filters,
                        m_config.ExcludeIDs, m_config.MaxRecipients, m_config.Data, m_config.FriendSelectorTitle,
                        OnRequestFinished);
                    break;
                }
            }
        }

        /// <summary>
        /// All three overloads share this callback, and the IResult is passed unchanged to the base
        /// Complete.
        /// </summary>
        void OnRequestFinished(IResult result)
        {
            Complete(result);
        }
    }
}

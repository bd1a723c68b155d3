/*
 * Holds the arguments for one Facebook app request and records which FB.AppRequest form they
 * belong to. Each constructor fixes AppRequestBehaviour and sets only the fields that form uses,
 * leaving the rest at their defaults. The setters are private, so the pairing that
 * FacebookAppRequest.Begin reads cannot change after construction.
 */
using System.Collections.Generic;
using Facebook.Unity;
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.Social
{
    public class FacebookAppRequestConfig
    {
        public enum AppRequestType
        {
            TypedWithTo,
            TypedWithFilters,
            UnTyped
        };

        public string Message { get; private set; }
        public OGActionType ActionType { get; private set; }
        public string ObjectId { get; private set; }
        public string[] To { get; private set; }
        public List<object> Filters { get; private set; }
        public string[] ExcludeIDs { get; private set; }
        public int? MaxRecipients { get; private set; }
        public string Data { get; private set; }
        public string FriendSelectorTitle { get; private set; }
        public AppRequestType AppRequestBehaviour { get; private set; }

        /// <summary>
        /// This constructor is chosen when a recipient array follows actionType and objectId, as in
        /// (msg, action, id, ids). Filters, ExcludeIDs and MaxRecipients stay null.
        /// </summary>
        public FacebookAppRequestConfig(string message, OGActionType actionType, string objectId,
            string[] to, string data = "", string friendSelectorTitle = "")
        {
            AppRequestBehaviour = AppRequestType.TypedWithTo;
            Message = message;
            ActionType = actionType;
            ObjectId = objectId;
            To = to;
            Data = data;
            FriendSelectorTitle = friendSelectorTitle;
        }

        //Facebook SDK Quirk: To is null
        public FacebookAppRequestConfig(string message, OGActionType actionType, string objectId,
            List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null,
            string data = "", string friendSelectorTitle = "")
        {
            // This constructor is picked by (msg, action, id), because the first one requires to.
            // Passing a bare null as the fourth argument matches both string[] and List<object>,
            // so the call does not compile.
            AppRequestBehaviour = AppRequestType.TypedWithFilters;
            Message = message;
            ActionType = actionType;
            ObjectId = objectId;
            Filters = filters;
            ExcludeIDs = excludeIds;
            MaxRecipients = maxRecipients;
            Data = data;
            FriendSelectorTitle = friendSelectorTitle;
        }

        //Facebook SDK Quirk: actionType and objId are null
        public FacebookAppRequestConfig(string message, string[] to = null, List<object> filters = null,
            string[] excludeIds = null, int? maxRecipients = null,
            string data = "", string friendSelectorTitle = "")
        {
            // This is the only constructor that accepts just a message, as in new
            // FacebookAppRequestConfig(msg), because the others require actionType and objectId.
            // ActionType and ObjectId stay unset.
            AppRequestBehaviour = AppRequestType.UnTyped;
            Message = message;
            To = to;
            Filters = filters;
            ExcludeIDs = excludeIds;
            MaxRecipients = maxRecipients;
            Data = data;
            FriendSelectorTitle = friendSelectorTitle;
        }
    }
}

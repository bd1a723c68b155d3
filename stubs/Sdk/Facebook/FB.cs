// Stand-in for the Facebook SDK for Unity (Facebook.Unity). There is no Facebook sign-in here, so
// nobody is ever logged in: a login, a Graph API call or an app request completes at once with an
// error result, and its callback runs once.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// What a Facebook call reports: Error is null when the call succeeded.
    /// </summary>
    public interface IResult
    {
        string Error { get; }
    }

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    /// <summary>
    /// The Open Graph action of a typed app request.
    /// </summary>
    public sealed class OGActionType
    {
    }

    public static class FB
    {
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<IResult> callback = null)
        {
            Fail("login with " + string.Join(",", permissions ?? new string[0]), "Facebook sign-in is not available", callback);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IResult> callback = null)
        {
            Fail(method + " " + query, "Not logged in", callback);
        }

        public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IResult> callback = null)
        {
            Fail("app request \"" + message + "\"", "Not logged in", callback);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, string[] to, string data = "",
            string title = "", FacebookDelegate<IResult> callback = null)
        {
            AppRequest(message, to, null, null, null, data, title, callback);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, List<object> filters = null,
            string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IResult> callback = null)
        {
            AppRequest(message, null, filters, excludeIds, maxRecipients, data, title, callback);
        }

        static void Fail(string call, string error, FacebookDelegate<IResult> callback)
        {
            Debug.Log("Facebook " + call + ": " + error);
            if (callback != null)
            {
                callback(new Result(error));
            }
        }

        sealed class Result : IResult
        {
            public Result(string error)
            {
                Error = error;
            }

            public string Error { get; private set; }
        }
    }
}

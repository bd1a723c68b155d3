// Part of the PCubed backend client stand-in: posts JSON to the server stand-in at the URL of the
// GAME_SERVER_URL setting (default http://127.0.0.1:8470) and reads its JSON answer or error.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace MelriLor.PCubed
{
    internal static class Backend
    {
        public const string DefaultUrl = "http://127.0.0.1:8470";
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public static string Url
        {
            get { return Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? DefaultUrl; }
        }

        /// <summary>
        /// Posts body to /pcubed/route; the answer's object, or null with the error the server gave
        /// (NetworkError when it cannot be reached).
        /// </summary>
        public static IDictionary<string, object> Post(string route, Dictionary<string, object> body, string sessionId, out Error error)
        {
            error = Error.None;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, Url + "/pcubed/" + route);
                request.Content = new StringContent(MiniJSON.Json.Serialize(body ?? new Dictionary<string, object>()), Encoding.UTF8, "application/json");
                if (!string.IsNullOrEmpty(sessionId))
                {
                    request.Headers.Add("session-id", sessionId);
                }
                using (var response = s_client.Send(request))
                {
                    var answer = MiniJSON.Json.Deserialize(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()) as IDictionary<string, object>;
                    object errorObject;
                    if (answer == null)
                    {
                        error = Error.UnknownError;
                    }
                    else if (answer.TryGetValue("error", out errorObject))
                    {
                        long code;
                        (errorObject as IDictionary<string, object>).TryGetTypedValue("code", (long)Error.UnknownError, out code);
                        error = Enum.IsDefined(typeof(Error), (int)code) ? (Error)code : Error.UnknownError;
                        return null;
                    }
                    return answer;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is System.Threading.Tasks.TaskCanceledException)
            {
                error = Error.NetworkError;
                return null;
            }
        }
    }
}

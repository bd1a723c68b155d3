/*
 * Sends signed HTTP requests through Unity's WWW and turns their replies into RequestStatus
 * results. SendRequest adds the version and a random nonce and copies the shared static header
 * table. It hashes the body or query with the session id and nonce into the dkc-rh header, then
 * records the request with its WWW in m_activeRequests. UpdateRequests must be called repeatedly:
 * it removes each entry that has finished, failed or outrun RequestTimeout. It builds each status
 * from the timeout, the JSON reply, an HTML error page or the raw WWW error, then notifies the
 * response handler, completes the Request and passes it to the error handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using MelriLor.Core;
using UnityEngine;

namespace AppServer
{
    public class RequestManager
    {
        const string STATUS_HEADER_KEY = "STATUS";
        const string ACCEPT_LANGUAGE_HEADER_KEY = "Accept-Language";

        private ConnectionConfig m_connectionConfig;
        private IRequestErrorHandler m_errorHandler;
        private IResponseHandler m_responseHandler;
        /// <summary>
        /// Signs POST bodies; m_getHasher signs GET URLs.
        /// </summary>
        private HashAlgorithm m_postHasher;
        private HashAlgorithm m_getHasher;
        /// <summary>
        /// Static, so session-id and Accept-Language entries written by any instance go on every
        /// later request; SendRequest copies it per request so the nonce and hash headers stay per
        /// request.
        /// </summary>
        private static Dictionary<string, string> s_headers = new Dictionary<string, string>()
        {
            { "content-type", "application/json" },
        };
        /// <summary>
        /// Each sent Request paired with its WWW, kept until ProcessPossiblyCompletedResponse
        /// reports it done.
        /// </summary>
        private List<KeyValuePair<Request, WWW>> m_activeRequests = new List<KeyValuePair<Request, WWW>>();
        /// <summary>
        /// Holds the method as a delegate once, so RemoveAll gets the same instance on every
        /// UpdateRequests call instead of a new conversion.
        /// </summary>
        private Predicate<KeyValuePair<Request, WWW>> m_completionCheckAndProcessPredicate;
        /// <summary>
        /// Cryptographic random source for the nonces.
        /// </summary>
        private RandomNumberGenerator m_random = RandomNumberGenerator.Create();

        public RequestManager(
            ConnectionConfig config,
            HashAlgorithm postHashingAlgo,
            HashAlgorithm getHashingAlgo,
            IRequestErrorHandler errorHandler,
            NetworkLogLevel logLevel,
            float requestTimeout,
            IResponseHandler responseHandler
            )
        {
            LogLevel = logLevel;
            m_connectionConfig = config;
            m_errorHandler = errorHandler;
            m_responseHandler = responseHandler;
            m_completionCheckAndProcessPredicate = ProcessPossiblyCompletedResponse;
            RequestTimeout = requestTimeout;
            m_postHasher = postHashingAlgo;
            m_getHasher = getHashingAlgo;
        }

        public NetworkLogLevel LogLevel { get; set; }

        public bool IsReady { get { return true; } }
        /// <summary>
        /// Seconds compared against Request.RunTime; a request running longer is completed with a
        /// TimeOut status.
        /// </summary>
        public float RequestTimeout { get; set; }

        public void SendRequest(Request r)
        {
            float version;
            // Only a version that parses as a float under the invariant culture is sent: "1.5"
            // sends 1.5, while "1.5.2" fails to parse and adds no version argument.
            if (float.TryParse(Application.version, NumberStyles.Float, CultureInfo.InvariantCulture, out version))
            {
                r.SetArgument("version", version);
            }

            // Must run before the header copy below, because it writes session-id into the static
            // table that the copy is taken from.
            SetSessionHeaders(r);

            Dictionary<string, string> headers;
            headers = new Dictionary<string, string>(s_headers);
            
            if (r.RequestType == Request.Type.GET)
            {
                // A GET has no body, so its nonce travels as a header; 32 random bytes become 64
                // hex characters.
                headers["dkc-n"] = CreateRandomNonce(32);
            }
            else
            {
                // A POST puts the nonce in its arguments, so the nonce lands in the JSON body and
                // is covered by the body hash.
                r.SetArgument("dkc-n", CreateRandomNonce(32));
            }

            // Copied after the version and nonce arguments were set, so both are included.
            Dictionary<string, object> dict = BuildRequestDataDict(r);

            string body = string.Empty;
            string url = m_connectionConfig.ServerURL + "/dkc" + r.URL;
            WWW www = null;
            string queryWithArgs = string.Empty;

            switch (r.RequestType)
            {
                case Request.Type.POST:
                {
                    body = JSON.Serialise(dict, false, true);
                    // The hash covers the exact serialised body plus the session id; headers has
                    // no dkc-n here, so the nonce enters the hash only through the body.
                    headers["dkc-rh"] = CreateRequestHash(body, headers, r.RequestType);
                    www = new WWW(url, Encoding.UTF8.GetBytes(body), headers);
                    break;
                }
                case Request.Type.GET:
                {
                    queryWithArgs = string.Format(url + "?{0}", BuildQueryString(dict));
                    // The hash covers the full URL with its query, the session id and the header
                    // nonce, and that same string is the one requested.
                    headers["dkc-rh"] = CreateRequestHash(queryWithArgs, headers, r.RequestType);
                    www = new WWW(queryWithArgs, null, headers);
                    break;
                }
                default:
                {
                    break;
                }
            }

            m_activeRequests.Add(new KeyValuePair<Request, WWW>(r, www));
            r.Begin();

			// Only POSTs have a body, so GETs take the second branch and log their full query URL
			// instead.
			if (LogLevel >= NetworkLogLevel.Informational && !string.IsNullOrEmpty(body))
			{
				Log.Info("<color=#83b2d9>>> [Server] Request</color>: {0}, \"{1}\", JSON body: \n{2}", r.RequestType.ToString(), url, body);
			}
			else if (LogLevel > NetworkLogLevel.Off)
			{
				Log.Info("<color=#83b2d9>>> [Server] Request</color>: {0}, \"{1}\"", r.RequestType.ToString(), queryWithArgs);
			}
		}

        public void UpdateRequests()
        {
            // Remove all requests that we've timed out or have completed
            m_activeRequests.RemoveAll(m_completionCheckAndProcessPredicate);
        }

        private void SetSessionHeaders(Request r)
        {
            // Only requests that need a session touch the header: a missing user logs an error and
            // leaves the previous value, and an empty session id removes it.
            if (r.RequiresSession)
            {
                if (r.User == null)
                {
                    Log.Error("<color=#83b2d9>[Server]</color> A request has been created with no user, but requires session is set to True. This request will likely fail");
                }
                else
                {
                    if (string.IsNullOrEmpty(r.User.SessionID))
                    {
                        if (s_headers.ContainsKey("session-id"))
                        {
                            s_headers.Remove("session-id");
                        }
                    }
                    else
                    {
                        // Stays in the shared table, so later requests without RequiresSession
                        // still carry it until it is replaced or removed.
                        s_headers["session-id"] = r.User.SessionID;
                    }
                }
            }
        }

        public void SetLanguageAcceptHeader(string content)
        {
            // Null or empty removes the header for all later requests; any other value replaces
            // it.
            if (string.IsNullOrEmpty(content))
            {
                if (s_headers.ContainsKey(ACCEPT_LANGUAGE_HEADER_KEY))
                {
                    s_headers.Remove(ACCEPT_LANGUAGE_HEADER_KEY);
                }
            }
            else
            {
                s_headers[ACCEPT_LANGUAGE_HEADER_KEY] = content;
            }
        }

        string BuildQueryString(Dictionary<string, object> dict)
        {
            List<string> qArgs = new List<string>();
            foreach (var p in dict)
            {
                // Values use their default string form and are joined in enumeration order; e.g.
                // entries ts=5 and lvl=3 give "ts=5&lvl=3".
                qArgs.Add(p.Key + "=" + p.Value);
            }
            return string.Join("&", qArgs.ToArray());
        }

        Dictionary<string, object> BuildRequestDataDict(Request r)
        {
            // A shallow copy, so entries added to it do not change the Request's own data.
            Dictionary<string, object> dict = new Dictionary<string, object>(r.RequestData);

            return dict;
        }

        static string SafeGetError(WWW www)
        {
            string error = null;
            try
            {
                error = www.error;
            }
            catch (Exception e)
            {
                DKCLog.Exception(e);
            }
            return error;
        }

        static string SafeGetText(WWW www)
        {
            string text = null;
            try
            {
                text = www.text;
            }
            catch (Exception e)
            {
                DKCLog.Exception(e);
            }
            return text;
        }

        /// <summary>
        /// Returns true to drop the entry from m_activeRequests, or false to keep it for the next
        /// UpdateRequests.
        /// </summary>
        bool ProcessPossiblyCompletedResponse(KeyValuePair<Request, WWW> kvp)
        {
            var r = kvp.Key;
            var www = kvp.Value;
            string wwwError = SafeGetError(www);
            string body = string.Empty;
            bool hasWWWError = !string.IsNullOrEmpty(wwwError);
            // A WWW error counts as completion even when isDone is not yet set.
            bool completionCondition = www.isDone || hasWWWError;
            bool timeoutCondition = r.RunTime > RequestTimeout;

            if (completionCondition || timeoutCondition)
            {
                IDictionary<string, object> dict = null;
                RequestStatus status = null;

                // A request counts as timed out only when it neither finished nor failed within
                // RequestTimeout; a finished reply wins when both hold.
                if (!completionCondition && timeoutCondition)
                {
                    status = new RequestStatus(Error.TimeOut, "SERVER_TIME_OUT");
                }
                else if (!hasWWWError)
                {
                    body = SafeGetText(www);
                    try
                    {
                        // A reply that throws or is not a JSON object leaves dict null and gives
                        // UnknownError; a thrown exception is also reported to Crashlytics with
                        // the URL and the body.
                        dict = JSON.Deserialise(body) as IDictionary<string, object>;
                    }
                    catch (Exception e)
                    {
                        dict = null;
                        Fabric.Crashlytics.Crashlytics.RecordCustomException("RequestManagerException", String.Format("{0}, {1}", e.Message, r.URL), e.StackTrace);
                        Fabric.Crashlytics.Crashlytics.Log("RequestManagerException: " + body);
                    }

                    if (dict == null)
                    {
                        status = new RequestStatus(Error.UnknownError, "Failed deserialise WWW.error");
                    }
                    else
                    {
                        // The server reports failures as an "error" object inside a normal reply,
                        // whose code and message become the status.
                        if (dict.ContainsKey("error"))
                        {
                            status = new RequestStatus(dict["error"] as IDictionary<string, object>);
                        }
                        else
                        {
                            status = new RequestStatus(Error.None, string.Empty);
                        }
                    }
                }
                else
                {
                    body = SafeGetText(www);

                    if (!string.IsNullOrEmpty(body))
                    {
                        // An HTML error page becomes a synthetic error dictionary; this relies on
                        // wwwError starting with a three-digit code and a space, e.g. "404 Not
                        // Found" gives code 404 and a message starting "HTTP Not Found".
                        if (www.text.Contains("<!DOCTYPE HTML"))
                        {
                            // Bad URL/server, but still returned an HTML 404/505/etc page instead of erroring out
                            hasWWWError = true;
                            int start;
                            int end;
                            var response = new Dictionary<string, object>();
                            response.Add("code", System.Convert.ToInt32(wwwError.Substring(0, 3)));

                            if (body.Contains("<title>"))
                            {
                                start = body.IndexOf("<title>", 0) + "<title>".Length;
                                end = body.IndexOf("</title>", 0);
                                // The text between the first <title> and </title> is added to the
                                // message.
                                response.Add("message", "HTTP " + wwwError.Substring(4) + ", " + body.Substring(start, end - start) + ". (May be caused by an unhandled server exception)");
                            }
                            else
                            {
                                response.Add("message", "HTTP " + wwwError.Substring(4));
                            }

                            status = new RequestStatus(response);
                        }
                        else if (body.Contains("<html>"))
                        {
                            // Totally unparseable request, doesn't look HTML or JSON. Could be a router error returned from the CDN.
                            hasWWWError = true;
                            int start;
                            int end;
                            var response = new Dictionary<string, object>();
                            // No HTTP code is parsed in this case, so -1 marks it; without a title
                            // the dictionary gets no message.
                            response.Add("code", -1);

                            // Try and get some sort of message out of it, if we can
                            if (body.Contains("<title>"))
                            {
                                start = body.IndexOf("<title>", 0) + "<title>".Length;
                                end = body.IndexOf("</title>", 0);
                                response.Add("message", "HTTP " + body.Substring(start, end - start));
                            }
                            status = new RequestStatus(response);
                        }
                        else
                        {
                            // A non-JSON error body yields null here and falls back to wwwError.
                            dict = JSON.Deserialise(body) as IDictionary<string, object>;
                            if (dict == null)
                            {
                                status = new RequestStatus(wwwError);
                            }
                            else
                            {
                                if (dict.ContainsKey("error"))
                                {
                                    status = new RequestStatus(dict["error"] as IDictionary<string, object>);
                                }
                                else
                                {
                                    status = new RequestStatus(wwwError);
                                }
                            }
                        }
                    }
                    else
                    {
                        status = new RequestStatus(wwwError);
                    }
                }

                string header;
                // The STATUS header is read only for completed replies without a WWW error; its
                // second space-separated token becomes HttpStatusCode.
                if (completionCondition && !hasWWWError && www.responseHeaders.TryGetValue(STATUS_HEADER_KEY, out header))
                {
                    status.SetStatusFromHeader(header);
                }

				if (LogLevel > NetworkLogLevel.Off)
				{
					Log.Info("<color=#83b2d9><< [Server] Response</color>: \"{0} {1}\" Status: {2} - Time: {3}",
						r.RequestType.ToString(), www.url, status.HttpStatusCode, r.RunTime);

					if (completionCondition)
					{
						if (hasWWWError)
						{
							Log.Error(string.Format("<color=#83b2d9><< [Server] Request</color>: {0} Error: {1}", r.URL, status));
						}
					}

					// Full logging prints the response JSON only when the transport succeeded.
					if (completionCondition && LogLevel == NetworkLogLevel.Full && !hasWWWError)
					{
						Log.Info(string.Format("<color=#83b2d9><< [Server] Request</color>: {0} JSON Response: \n{1}", r.URL, body));
					}
				}

                // The response handler is called before Complete, and the error handler after it,
                // so only the error handler sees the completed Request.
                m_responseHandler.OnResponseReceived(r);
                r.Complete(status, dict);

                if (m_errorHandler != null)
                {
                    m_errorHandler.HandleErrors(r);
                }

                // Only timed-out requests have their WWW disposed here.
                if ((!completionCondition) && timeoutCondition)
                {
                    www.Dispose();
                }
               
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills length bytes from the cryptographic generator and hex-encodes them, so 32 bytes
        /// give 64 lowercase characters.
        /// </summary>
        private string CreateRandomNonce(int length)
        {
            byte[] nonce = new byte[length];

            m_random.GetBytes(nonce);

            string hex = string.Empty;

            for (var i = 0; i < length; ++i)
            {
                hex += string.Format("{0:X2}", nonce[i]);
            }

            return hex.ToLower();
        }

        /// <summary>
        /// Concatenates body, session id and header nonce, hashes the UTF-8 bytes with the POST or
        /// GET algorithm and returns lowercase hex; a missing session or nonce header adds an empty
        /// string.
        /// </summary>
        private string CreateRequestHash(string body, Dictionary<string, string> headers, Request.Type requestType)
        {
            string nonce;
            // A GET carries its nonce in the "dkc-n" header; a POST has it in the body instead.
            if (!headers.TryGetValue("dkc-n", out nonce))
            {
                nonce = string.Empty;
            }

            string session;
            if (!headers.TryGetValue("session-id", out session))
            {
                session = string.Empty;
            }

            string stencil = body + session + nonce;
            byte[] bodyBlob = Encoding.UTF8.GetBytes(stencil);
            HashAlgorithm hasher;

            // Every type other than GET uses the POST hasher.
            if (requestType != Request.Type.GET)
            {
                hasher = m_postHasher;
            }
            else
            {
                hasher = m_getHasher;
            }

            byte[] bytes = hasher.ComputeHash(bodyBlob);

            string hex = string.Empty;

            for (var i = 0; i < bytes.Length; ++i)
            {
                hex += string.Format("{0:X2}", bytes[i]);
            }
            return hex.ToLower();
        }

    }
}

/*
 * Carries the outcome of a server request as an HTTP status code, a server Error value and a
 * description. It is built from a timeout or transport message, copied from another status, or
 * read from the server's error dictionary. SetStatusFromHeader can then add the HTTP code from a
 * status line.
 */
using System;
using System.Collections.Generic;
using MelriLor.PCubed;

namespace AppServer
{
    public class RequestStatus
    {
        private static readonly char[] s_headerSplit = new char[] { ' ' };

        public int HttpStatusCode;
        public Error Error;
        public string Description;

        public RequestStatus(RequestStatus status)
        {
            Error = status.Error;
            HttpStatusCode = status.HttpStatusCode;
            Description = status.Description;
        }

        public RequestStatus(Error error, string description)
        {
            Error = error;
            Description = description;
        }

        /// <summary>
        /// A bare description always means UnknownError.
        /// </summary>
        public RequestStatus(string description) : this(Error.UnknownError, description)
        {
        }

        public RequestStatus(IDictionary<string, object> dict)
        {
            int code = 0;

            if (dict.TryGetTypedValue("code", 1000, out code))
            {
                // A code that is not a defined Error value collapses to UnknownError.
                if (Enum.IsDefined(typeof(Error), code))
                {
                    Error = (Error)code;
                }
                else
                {
                    Error = Error.UnknownError;
                }
            }

            dict.TryGetTypedValue("message", out Description);
        }

        public void SetStatusFromHeader(string header)
        {
            string[] split = header.Split(s_headerSplit);

            if (split.Length > 1)
            {
                // e.g. "HTTP/1.1 503 Service Unavailable" gives 503; since that is at least 400
                // and Error is None, Error becomes UnknownError, while an error already set by the
                // server is kept.
                int.TryParse(split[1], out HttpStatusCode);

                if (HttpStatusCode >= 400 && Error == Error.None)
                {
                    Error = Error.UnknownError;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("[RequestStatus: HttpStatusCode={0}, ServerErrorCode={1} {2}, Description={3}]", HttpStatusCode, (int)Error, Error, Description);
        }
    }
}

using System;
using System.Collections.Generic;
using MelriLor.PCubed;
using UnityEngine;

namespace AppServer
{
    /// <summary>
    /// One game-server request: its route, the user whose session signs it, its arguments, and once
    /// RequestManager completes it, the status and the reply.
    /// </summary>
    public class Request
    {
        public enum Type
        {
            GET,
            POST
        }

        private readonly Dictionary<string, object> m_requestData = new Dictionary<string, object>();
        private float m_beginTime;

        public Request(string url, User user, Type requestType)
        {
            URL = url;
            User = user;
            RequestType = requestType;
            RequiresSession = true;
        }

        /// <summary>
        /// Runs once, when the request completes, after Status and ResponseData are set.
        /// </summary>
        public event Action<Request> Completed;

        public string URL { get; private set; }
        public User User { get; private set; }
        public Type RequestType { get; private set; }
        public bool RequiresSession { get; set; }
        public IDictionary<string, object> RequestData { get { return m_requestData; } }
        public IDictionary<string, object> ResponseData { get; private set; }
        public RequestStatus Status { get; private set; }
        public bool IsDone { get; private set; }

        public bool IsSuccessful
        {
            get { return IsDone && Status != null && Status.Error == Error.None; }
        }

        /// <summary>
        /// Seconds since the request was sent.
        /// </summary>
        public float RunTime
        {
            get { return Time.realtimeSinceStartup - m_beginTime; }
        }

        public void SetArgument(string key, object value)
        {
            m_requestData[key] = value;
        }

        public void Begin()
        {
            m_beginTime = Time.realtimeSinceStartup;
            IsDone = false;
        }

        public void Complete(RequestStatus status, IDictionary<string, object> responseData)
        {
            Status = status;
            ResponseData = responseData;
            IsDone = true;
            if (Completed != null)
            {
                Completed(this);
            }
        }
    }
}

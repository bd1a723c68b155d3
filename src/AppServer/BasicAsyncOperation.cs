using System.Collections;
using UnityEngine;

namespace AppServer
{
    /// <summary>
    /// Waits on a sent request; a coroutine yields it, or its Wait, until the request completes.
    /// </summary>
    public class BasicAsyncOperation : CustomYieldInstruction
    {
        private readonly RequestManager m_requestManager;
        private readonly Request m_request;

        public BasicAsyncOperation(RequestManager requestManager, Request request)
        {
            m_requestManager = requestManager;
            m_request = request;
            m_request.Completed += OnCompleted;
        }

        public Request Request
        {
            get { return m_request; }
        }

        public RequestStatus Status
        {
            get { return m_request.Status; }
        }

        public bool IsDone
        {
            get { return m_request.IsDone; }
        }

        public bool IsSuccessful
        {
            get { return m_request.IsSuccessful; }
        }

        public override bool keepWaiting
        {
            get { return !IsDone; }
        }

        public IEnumerator Wait()
        {
            while (!IsDone)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Sends the request again; it is done once its new reply arrives.
        /// </summary>
        public void Resend()
        {
            m_requestManager.SendRequest(m_request);
        }

        /// <summary>
        /// Waits with AutoRetryRequestHandler's retries; showPopup keeps retrying past its limits.
        /// </summary>
        public IEnumerator RetryableWait(bool showPopup = false)
        {
            var handler = new VALVANIA.Online.AutoRetryRequestHandler(this);
            handler.Configure(showPopup: showPopup);
            yield return handler.Run();
        }

        protected virtual void OnCompleted(Request request)
        {
        }
    }
}

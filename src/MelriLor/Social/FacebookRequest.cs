using System;
using Facebook.Unity;
using MelriLor.Core;

namespace MelriLor.Social
{
    /// <summary>
    /// One call to the Facebook SDK. A subclass starts it in Begin and hands the SDK's result to
    /// Complete, which runs the completion callback and lets FacebookRequestQueue begin the next
    /// request.
    /// </summary>
    public abstract class FacebookRequest
    {
        public enum RequestType
        {
            AppRequest,
            Permissions
        }

        Action<FacebookRequest> m_onCompleteCallback;

        protected FacebookRequest(RequestType type, Action<FacebookRequest> onCompleteCallback)
        {
            Type = type;
            m_onCompleteCallback = onCompleteCallback;
        }

        public RequestType Type { get; private set; }

        /// <summary>
        /// The SDK's result; null until the request completes.
        /// </summary>
        public IResult Result { get; private set; }

        public virtual void Begin()
        {
            Log.Debug("Facebook request begins: {0}", Type);
        }

        protected void Complete(IResult result)
        {
            Result = result;
            Log.Debug("Facebook request completes: {0} {1}", Type, string.IsNullOrEmpty(result.Error) ? "OK" : result.Error);

            if (m_onCompleteCallback != null)
            {
                m_onCompleteCallback(this);
            }
            FacebookRequestQueue.OnRequestCompleted(this);
        }
    }
}

using System.Collections.Generic;

namespace MelriLor.Social
{
    /// <summary>
    /// Runs Facebook requests one at a time, in the order they are added, since the SDK shows one
    /// dialog at a time. A request added while another runs waits until that one completes.
    /// </summary>
    public static class FacebookRequestQueue
    {
        static readonly Queue<FacebookRequest> s_waiting = new Queue<FacebookRequest>();
        static FacebookRequest s_current;

        public static void Add(FacebookRequest request)
        {
            s_waiting.Enqueue(request);
            if (s_current == null)
            {
                BeginNext();
            }
        }

        /// <summary>
        /// A request begun outside the queue changes nothing here.
        /// </summary>
        internal static void OnRequestCompleted(FacebookRequest request)
        {
            if (request == s_current)
            {
                s_current = null;
                BeginNext();
            }
        }

        static void BeginNext()
        {
            if (s_waiting.Count > 0)
            {
                s_current = s_waiting.Dequeue();
                s_current.Begin();
            }
        }
    }
}

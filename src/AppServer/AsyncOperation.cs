using System;

namespace AppServer
{
    /// <summary>
    /// A request whose reply is parsed into Data when it completes.
    /// </summary>
    public class AsyncOperation<T> : BasicAsyncOperation
    {
        private readonly Func<Request, T> m_parser;

        public AsyncOperation(RequestManager requestManager, Request request, Func<Request, T> parser)
            : base(requestManager, request)
        {
            m_parser = parser;
        }

        public T Data { get; private set; }

        /// <summary>
        /// A reply the parser cannot read leaves Data at its default; the exception is logged.
        /// </summary>
        protected override void OnCompleted(Request request)
        {
            try
            {
                Data = m_parser(request);
            }
            catch (Exception e)
            {
                DKCLog.Exception(e);
            }
        }
    }
}

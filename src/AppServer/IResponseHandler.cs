namespace AppServer
{
    /// <summary>
    /// Told when a request has its answer, before the request is completed.
    /// </summary>
    public interface IResponseHandler
    {
        void OnResponseReceived(Request request);
    }
}

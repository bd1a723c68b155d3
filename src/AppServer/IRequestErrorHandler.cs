namespace AppServer
{
    /// <summary>
    /// Told of every completed request, to act on its errors.
    /// </summary>
    public interface IRequestErrorHandler
    {
        void HandleErrors(Request request);
    }
}

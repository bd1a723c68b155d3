namespace AppServer
{
    /// <summary>
    /// The game server's error codes, as its error object's "code" gives them.
    /// </summary>
    public enum Error
    {
        None = 0,
        UnknownError = 1,
        TimeOut = 2,
        InvalidSession = 3,
        InvalidHash = 4,
        InvalidNonce = 5,
        InvalidArgument = 6,
        NotFound = 7,
        AlreadyClaimed = 8,
    }
}

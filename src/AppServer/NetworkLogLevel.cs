namespace AppServer
{
    /// <summary>
    /// How much RequestManager logs: nothing, each request and response, their bodies, and the
    /// replies' JSON too.
    /// </summary>
    public enum NetworkLogLevel
    {
        Off,
        Minimal,
        Informational,
        Full
    }
}

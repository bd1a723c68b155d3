namespace MelriLor.Advertising
{
    /// <summary>
    /// A provider's answer to a request to cache an ad.
    /// </summary>
    public enum CacheAdResponse
    {
        Requested,
        NotSupported
    }
}

/// <summary>
/// How high a message the game makes for itself ranks in the inbox.
/// </summary>
public enum ClientInboxMessagePriority
{
    DefaultPriority,
    SpecialOffer
}

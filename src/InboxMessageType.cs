/// <summary>
/// What an inbox message is for; a backend message carries it in its data as "message_type_enum".
/// </summary>
public enum InboxMessageType
{
    CustomerSupport,
    LeaderboardEvent,
    Raided,
    DailyLoginEvent,
    LimitedTimeOffer,
    ExternalDeeplink,
    CommandMessage
}

using MelriLor.PCubed.Services.Message;

/// <summary>
/// A message the backend holds for the player; claiming it marks it read there.
/// </summary>
public class OnlineInboxMessage : LocalInboxMessage
{
    public OnlineInboxMessage(InboxMessageType type, PCubedMessage message)
        : base(type, ClientInboxMessagePriority.DefaultPriority, message.TypedMessageID, message.Data)
    {
        GUID = message.GUID;
        RecipientType = message.RecipientType;
        EventID = message.EventID;
        SetExpiryDate(message.ExpiryDate);
    }
}

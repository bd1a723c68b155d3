using System.Collections.Generic;
using MelriLor.PCubed.Services.Message;

/// <summary>
/// A message the game makes for itself (a monthly card's payout, a customer support grant); the
/// backend never knows of it.
/// </summary>
public class ClientOnlyInboxMessage : LocalInboxMessage
{
    public ClientOnlyInboxMessage(string guid, InboxMessageType type, ClientInboxMessagePriority priority, IDictionary<string, object> data)
        : base(type, priority, 0, data)
    {
        GUID = guid;
        RecipientType = MessageRecipientType.ClientOnly;
    }

    /// <summary>
    /// The chest the claim grants, kept in the ChestID field.
    /// </summary>
    public void SetChest(string chestId)
    {
        Data[InboxManager.Fields.ChestID] = chestId;
    }
}

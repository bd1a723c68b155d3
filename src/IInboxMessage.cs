using System;
using System.Collections.Generic;
using MelriLor.PCubed.Services.Message;

/// <summary>
/// One inbox message: its type, addressing and expiry, and a payload of named fields
/// (InboxManager.Fields) read as text, numbers or toggles.
/// </summary>
public interface IInboxMessage
{
    string GUID { get; }
    InboxMessageType MessageType { get; }
    MessageRecipientType RecipientType { get; }
    /// <summary>
    /// The message's number among the backend's messages of its kind (a leaderboard reward's id).
    /// </summary>
    int TypedMessageID { get; }
    int EventID { get; }
    bool LinkedToEvent { get; }
    DateTime ExpiryDate { get; }
    /// <summary>
    /// ExpiryDate as a timestamp in seconds.
    /// </summary>
    double ExpiryTime { get; }
    bool IsRead { get; set; }
    bool IsSeen { get; }
    IDictionary<string, object> Data { get; }

    void SetExpiryDate(DateTime expiryDate);
    /// <summary>
    /// The field converted to T, or defaultValue when it is missing or does not convert.
    /// </summary>
    T Get<T>(string field, T defaultValue);
    string GetOrNull(string field);
    T GetOrNull<T>(string field);
    bool IsBoolToggled(string field);
}

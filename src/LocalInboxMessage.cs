/*
 * Wraps a message's field dictionary with typed accessors. Get returns a field as is when it
 * already has the asked type; otherwise it converts it with invariant culture. It falls back to
 * the given default when the field is missing, null or can't be converted. GetOrNull and
 * IsBoolToggled are built on Get.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MelriLor.PCubed.Services.Message;

/// <summary>
/// An inbox message held on the device: its fields live in memory and InboxManager saves it with
/// the profile.
/// </summary>
public class LocalInboxMessage : IInboxMessage
{
    private readonly IDictionary<string, object> m_data;

    public LocalInboxMessage(InboxMessageType type, ClientInboxMessagePriority priority, int typedMessageID, IDictionary<string, object> data)
    {
        MessageType = type;
        Priority = priority;
        TypedMessageID = typedMessageID;
        // The caller's dictionary is kept, not copied, so a change through Data or through the
        // caller's reference is seen by both.
        m_data = data ?? new Dictionary<string, object>();
    }

    public string GUID { get; set; }
    public InboxMessageType MessageType { get; private set; }
    public ClientInboxMessagePriority Priority { get; private set; }
    public MessageRecipientType RecipientType { get; set; }
    public int TypedMessageID { get; private set; }
    public int EventID { get; protected set; }
    /// <summary>
    /// Only a subclass can set EventID, and 0 means no event.
    /// </summary>
    public bool LinkedToEvent { get { return EventID != 0; } }
    /// <summary>
    /// Until SetExpiryDate is called, this is DateTime.MinValue.
    /// </summary>
    public DateTime ExpiryDate { get; private set; }
    public double ExpiryTime { get { return DKCTime.ToTimestamp(ExpiryDate); } }
    public bool IsRead { get; set; }
    public bool IsSeen { get; set; }
    public IDictionary<string, object> Data { get { return m_data; } }

    public void SetExpiryDate(DateTime expiryDate)
    {
        ExpiryDate = expiryDate;
    }

    public T Get<T>(string field, T defaultValue)
    {
        object value;
        if (!m_data.TryGetValue(field, out value) || value == null)
        {
            return defaultValue;
        }
        if (value is T typed)
        {
            return typed;
        }
        try
        {
            // For example, a stored long 5 read as int gives 5. Text "abc" read as int throws
            // FormatException and yields the default.
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
        {
            return defaultValue;
        }
    }

    public string GetOrNull(string field)
    {
        return Get<string>(field, null);
    }

    public T GetOrNull<T>(string field)
    {
        return Get(field, default(T));
    }

    public bool IsBoolToggled(string field)
    {
        // A missing field is compared as ToggleOff. A non-string value is first converted to text,
        // so a stored bool true reads as "True".
        return string.Equals(Get(field, InboxManager.Fields.ToggleOff), InboxManager.Fields.ToggleOn, StringComparison.OrdinalIgnoreCase);
    }
}

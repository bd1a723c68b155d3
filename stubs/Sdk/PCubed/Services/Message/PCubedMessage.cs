// Part of the PCubed backend client stand-in: one message the backend holds for the player.
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services.Message
{
    public class PCubedMessage
    {
        public string GUID;
        public MessageRecipientType RecipientType;
        public int TypedMessageID;
        public int EventID;
        public DateTime ExpiryDate;
        public IDictionary<string, object> Data;

        /// <summary>
        /// Reads the backend's message object: {"guid", "typed_id", "event_id", "expiry" (epoch
        /// seconds), "data": {...}}, with "recipient": "broadcast" when sent to every player.
        /// </summary>
        internal static PCubedMessage Parse(IDictionary<string, object> entry)
        {
            var message = new PCubedMessage { GUID = (string)entry["guid"], RecipientType = MessageRecipientType.User };
            string recipient;
            if (entry.TryGetTypedValue("recipient", out recipient) && recipient == "broadcast")
            {
                message.RecipientType = MessageRecipientType.Broadcast;
            }
            long number;
            entry.TryGetTypedValue("typed_id", 0L, out number);
            message.TypedMessageID = (int)number;
            entry.TryGetTypedValue("event_id", 0L, out number);
            message.EventID = (int)number;
            entry.TryGetTypedValue("expiry", 0L, out number);
            message.ExpiryDate = Helpers.EpochTimeToUTCTime(number);
            IDictionary<string, object> data;
            entry.TryGetTypedValue("data", out data);
            message.Data = data ?? new Dictionary<string, object>();
            return message;
        }
    }
}

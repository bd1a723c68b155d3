// Part of the PCubed backend client stand-in: the messages the backend holds for the logged-in
// player, fetched and marked read at the server stand-in.
using System.Collections.Generic;
using MelriLor.PCubed.Services.Message;

namespace MelriLor.PCubed.Services
{
    public class MessagingService
    {
        private readonly UserService m_userService;

        internal MessagingService(UserService userService)
        {
            m_userService = userService;
        }

        /// <summary>
        /// The unread messages of the last successful request.
        /// </summary>
        public List<PCubedMessage> AllMessages { get; } = new List<PCubedMessage>();

        public AsyncPCubedOperation<List<PCubedMessage>> RequestMessages()
        {
            Error error;
            var answer = Backend.Post("messaging/get", null, SessionId, out error);
            if (answer != null)
            {
                AllMessages.Clear();
                foreach (IDictionary<string, object> entry in (List<object>)answer["messages"])
                {
                    AllMessages.Add(PCubedMessage.Parse(entry));
                }
            }
            return new AsyncPCubedOperation<List<PCubedMessage>>(AllMessages, error);
        }

        /// <summary>
        /// Fails for a message the backend does not hold unread for the player.
        /// </summary>
        public AsyncPCubedOperation<bool> MarkMessageRead(string guid)
        {
            Error error;
            var answer = Backend.Post("messaging/mark_read", new Dictionary<string, object> { { "guid", guid } }, SessionId, out error);
            if (answer != null)
            {
                AllMessages.RemoveAll(message => message.GUID == guid);
            }
            return new AsyncPCubedOperation<bool>(answer != null, error);
        }

        string SessionId
        {
            get { return m_userService.CurrentUser == null ? null : m_userService.CurrentUser.SessionID; }
        }
    }
}

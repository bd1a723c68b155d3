using AppServer;

namespace VALVANIA.Online
{
    /// <summary>
    /// This service class is used to manually sent Game Inbox request to server.
    /// </summary>
    public class InboxService : AppServer.OnlineService
    {
        public InboxService()
        {
        }

        /// <summary>
        /// Marks the support message as claimed for the current user.
        /// </summary>
        public AppServer.BasicAsyncOperation ClaimSupportMessage(int messageID)
        {
            // The operation is built from the request before SendRequest is called, the same order
            // every request here uses.
            AppServer.Request request = new AppServer.Request("/valvania/support/claim", m_userService.CurrentUser, AppServer.Request.Type.POST);
            request.SetArgument("message_id", messageID);
            AppServer.BasicAsyncOperation op = new AppServer.BasicAsyncOperation(m_requestManager, request);
            m_requestManager.SendRequest(request);

            return op;
        }

        /// <summary>
        /// The gift is identified by a GUID string, not an int, and is posted to the messaging
        /// mark_read endpoint rather than a claim endpoint.
        /// </summary>
        public AppServer.BasicAsyncOperation ClaimGlobalGiftMessage(string messageGUID)
        {
            AppServer.Request request = new AppServer.Request("/valvania/messaging/mark_read", m_userService.CurrentUser, AppServer.Request.Type.POST);
            request.SetArgument("guid", messageGUID);
            AppServer.BasicAsyncOperation op = new AppServer.BasicAsyncOperation(m_requestManager, request);
            m_requestManager.SendRequest(request);
            
            return op;
        }
    }
}

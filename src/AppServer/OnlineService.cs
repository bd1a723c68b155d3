namespace AppServer
{
    /// <summary>
    /// A group of game-server requests, sent through the RequestManager for the backend's current
    /// user.
    /// </summary>
    public abstract class OnlineService
    {
        protected RequestManager m_requestManager;
        protected MelriLor.PCubed.Services.UserService m_userService;

        protected OnlineService()
        {
        }

        public void Initialise(RequestManager requestManager, MelriLor.PCubed.Services.UserService userService)
        {
            m_requestManager = requestManager;
            m_userService = userService;
        }
    }
}

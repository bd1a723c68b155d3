// Part of the PCubed backend client stand-in: makes anonymous accounts and logs them in at the
// server stand-in. A login also brings the backend's clock to the TimeService, and a login as
// another user than before tells the LoginChanged listeners.
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
    public class UserService
    {
        private readonly TimeService m_timeService;

        internal UserService(TimeService timeService)
        {
            m_timeService = timeService;
        }

        public event Action<User> LoginChanged;

        public User CurrentUser { get; private set; }
        public bool IsCurrentUserAuthenticated { get; private set; }

        internal string SessionId
        {
            get { return CurrentUser == null ? null : CurrentUser.SessionID; }
        }

        public class UserResult
        {
            public User User;
            public ServiceRequestStatus RequestStatus;
        }

        /// <summary>
        /// An anonymous account is a new GUID identity made on the device; the backend registers it
        /// at its first login.
        /// </summary>
        public AsyncPCubedOperation<UserResult> CreateAnonymousUser(Action<UserResult> callback)
        {
            var result = new UserResult
            {
                User = new User("guid", Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N")),
                RequestStatus = new ServiceRequestStatus(Error.None)
            };
            callback?.Invoke(result);
            return new AsyncPCubedOperation<UserResult>(result, Error.None);
        }

        public AsyncPCubedOperation<UserResult> Login(Action<UserResult> callback, string authType, string token)
        {
            var body = new Dictionary<string, object> { { "type", authType }, { "token", token } };
            var operation = Call("user/login", body, callback);
            if (operation.IsSuccessful)
            {
                bool changed = CurrentUser == null || CurrentUser.PCubedID != operation.Data.User.PCubedID;
                CurrentUser = operation.Data.User;
                IsCurrentUserAuthenticated = true;
                if (changed && LoginChanged != null)
                {
                    LoginChanged(CurrentUser);
                }
            }
            return operation;
        }

        AsyncPCubedOperation<UserResult> Call(string route, Dictionary<string, object> body, Action<UserResult> callback)
        {
            Error error;
            var answer = Backend.Post(route, body, null, out error);
            var result = new UserResult { RequestStatus = new ServiceRequestStatus(error) };
            if (answer != null)
            {
                result.User = User.Parse((IDictionary<string, object>)answer["user"]);
                double serverTime;
                if (answer.TryGetTypedValue("time", out serverTime))
                {
                    m_timeService.SetServerTime(serverTime);
                }
            }
            callback?.Invoke(result);
            return new AsyncPCubedOperation<UserResult>(result, error);
        }
    }
}

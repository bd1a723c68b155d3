// Part of the PCubed backend client stand-in: sends store receipts to the server stand-in for
// validation; the server refuses every receipt.
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
    public class ReceiptService
    {
        private readonly PCubedManager m_manager;

        internal ReceiptService(PCubedManager manager)
        {
            m_manager = manager;
        }

        public AsyncPCubedOperation<bool> ValidateReceipt(Dictionary<string, object> receipt, string type = "purchase")
        {
            return Send("receipt/validate", new Dictionary<string, object> { { "receipt", receipt }, { "type", type } });
        }

        public AsyncPCubedOperation<bool> CloseReceipt(Dictionary<string, object> receipt)
        {
            return Send("receipt/close", new Dictionary<string, object> { { "receipt", receipt } });
        }

        AsyncPCubedOperation<bool> Send(string route, Dictionary<string, object> body)
        {
            var user = m_manager.GetService<UserService>().CurrentUser;
            Error error;
            var answer = Backend.Post(route, body, user == null ? null : user.SessionID, out error);
            bool valid = false;
            if (answer != null)
            {
                answer.TryGetTypedValue("valid", out valid);
            }
            return new AsyncPCubedOperation<bool>(valid, error, answer);
        }
    }
}

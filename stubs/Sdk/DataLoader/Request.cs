// Stands in for the DataLoader web request under a PCubed backend call: whether it succeeded and
// the JSON object the backend answered.
using System.Collections.Generic;

namespace DataLoader
{
    public class Request
    {
        public Request(IDictionary<string, object> responseData, bool isSuccessful)
        {
            ResponseData = responseData;
            IsSuccessful = isSuccessful;
        }

        public bool IsSuccessful { get; private set; }

        /// <summary>
        /// The backend's answer; null when the call failed.
        /// </summary>
        public IDictionary<string, object> ResponseData { get; private set; }
    }
}

// Part of the PCubed backend client stand-in: how a backend call ended.
namespace MelriLor.PCubed
{
    public class ServiceRequestStatus
    {
        public ServiceRequestStatus(Error error)
        {
            PCubedError = error;
        }

        public Error PCubedError { get; private set; }
    }
}

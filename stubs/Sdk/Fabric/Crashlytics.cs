// Stand-in for the Fabric Crashlytics SDK: crash reports and their keys go to the log.
using System.Diagnostics;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void Log(string message)
        {
            UnityEngine.Debug.Log("Crashlytics: " + message);
        }

        public static void SetUserIdentifier(string identifier)
        {
            UnityEngine.Debug.Log("Crashlytics user: " + identifier);
        }

        public static void RecordCustomException(string name, string reason, string stackTrace)
        {
            // The stack trace is dropped here and never reaches the log; Fabric records it along
            // with the exception.
            UnityEngine.Debug.LogWarning("Crashlytics exception " + name + ": " + reason);
        }

        public static void RecordCustomException(string name, string reason, StackTrace stackTrace)
        {
            RecordCustomException(name, reason, stackTrace == null ? null : stackTrace.ToString());
        }
    }
}

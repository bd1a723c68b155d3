// Files that import both UnityEngine and MelriLor.Core mean the engine's Application when they name
// it bare; this one is always named in full.
global using Application = UnityEngine.Application;

using System;

namespace MelriLor.Core
{
    /// <summary>
    /// The running app as the framework sees it: tells listeners when it is paused or resumed, and
    /// compares its version with another.
    /// </summary>
    public class Application : SingletonBehaviour<Application>
    {
        /// <summary>
        /// Raised with true when the app goes to the background and false when it comes back.
        /// </summary>
        public static event Action<bool> ApplicationPaused;

        void OnApplicationPause(bool paused)
        {
            if (ApplicationPaused != null)
            {
                ApplicationPaused(paused);
            }
        }

        /// <summary>
        /// Compares the running version with version, number by number (a missing number is 0):
        /// positive when the running app is newer, negative when older, 0 when the same.
        /// </summary>
        public int CompareApplicationVersion(string version)
        {
            string[] running = UnityEngine.Application.version.Split('.');
            string[] other = version.Split('.');
            for (int i = 0; i < Math.Max(running.Length, other.Length); i++)
            {
                int a = i < running.Length ? int.Parse(running[i]) : 0;
                int b = i < other.Length ? int.Parse(other[i]) : 0;
                if (a != b)
                {
                    return a.CompareTo(b);
                }
            }
            return 0;
        }
    }
}

/*
 * Holds AppsFlyer settings: developer key, sandbox purchase mode and debug logging.
 */
using UnityEngine;

namespace MelriLor.AppsFlyerCore
{
    public class AppsFlyerConfig : ScriptableObject
    {
        public string DevKey;
        public bool SandboxPurchases;
        public bool EnableDebugLogging;
    }
}

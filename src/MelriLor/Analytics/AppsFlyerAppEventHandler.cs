/*
 * Lets a project rewrite an outgoing event and decide whether AppsFlyer sends it.
 */
using UnityEngine;

namespace MelriLor.Analytics
{
    public abstract class AppsFlyerAppEventHandler : ScriptableObject
    {
        public abstract AnalyticEvent ProcessAppEvent(AnalyticEvent appEvent, out bool shouldSend);
    }
}

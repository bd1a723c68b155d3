/*
 * Routes all game logging to the engine's Debug class. Debug and Info both use Debug.Log, while
 * Warning and Error use their own levels. Format calls string.Format only when arguments are
 * given.
 */
namespace MelriLor.Core
{
    /// <summary>
    /// Writes to the engine's log; a message with arguments is formatted like string.Format.
    /// </summary>
    public static class Log
    {
        public static void Debug(string message, params object[] args) { UnityEngine.Debug.Log(Format(message, args)); }
        public static void Info(string message, params object[] args) { UnityEngine.Debug.Log(Format(message, args)); }
        public static void Warning(string message, params object[] args) { UnityEngine.Debug.LogWarning(Format(message, args)); }
        public static void Error(string message, params object[] args) { UnityEngine.Debug.LogError(Format(message, args)); }

        static string Format(string message, object[] args)
        {
            // Without arguments the message is written as is, so braces in it are harmless. With
            // arguments, unbalanced braces make string.Format throw FormatException.
            return args == null || args.Length == 0 ? message : string.Format(message, args);
        }
    }
}

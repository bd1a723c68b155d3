/*
 * Forwards game log calls to the Core Log class, which formats them and writes them to the engine
 * log. Log and Info write at the same level. Both exception overloads skip formatting and go
 * straight to the engine's LogException.
 */
using System;

/// <summary>
/// The game's log, formatting its arguments like string.Format, through MelriLor.Core.Log.
/// </summary>
public static class DKCLog
{
    public static void Log(string message, params object[] args) { MelriLor.Core.Log.Info(message, args); }
    public static void Info(string message, params object[] args) { MelriLor.Core.Log.Info(message, args); }
    public static void Debug(string message, params object[] args) { MelriLor.Core.Log.Debug(message, args); }
    public static void Warning(string message, params object[] args) { MelriLor.Core.Log.Warning(message, args); }
    public static void Error(string message, params object[] args) { MelriLor.Core.Log.Error(message, args); }
    public static void Error(Exception exception) { UnityEngine.Debug.LogException(exception); }
    public static void Exception(Exception exception) { UnityEngine.Debug.LogException(exception); }
}

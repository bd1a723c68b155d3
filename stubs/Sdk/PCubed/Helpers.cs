// Part of the PCubed backend client stand-in: reading typed values out of parsed JSON, and epoch
// time conversions.
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed
{
    public static class Helpers
    {
        public static readonly DateTime EpochTimeStamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime EpochTimeToUTCTime(long seconds)
        {
            return EpochTimeStamp.AddSeconds(seconds);
        }

        /// <summary>
        /// True when the key holds a value convertible to T, which is then given out.
        /// </summary>
        public static bool TryGetTypedValue<T>(this IDictionary<string, object> dict, string key, out T value)
        {
            value = default(T);
            object raw;
            if (dict == null || !dict.TryGetValue(key, out raw) || raw == null)
            {
                return false;
            }
            if (raw is T typed)
            {
                value = typed;
                return true;
            }
            try
            {
                value = (T)Convert.ChangeType(raw, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the key's value, or defaultValue when the key is missing; false only when the key
        /// holds a value that is not convertible to T.
        /// </summary>
        public static bool TryGetTypedValue<T>(this IDictionary<string, object> dict, string key, T defaultValue, out T value)
        {
            if (dict == null || !dict.ContainsKey(key) || dict[key] == null)
            {
                value = defaultValue;
                return true;
            }
            if (dict.TryGetTypedValue(key, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }
    }
}

/*
 * Reads a typed entry from a DictionaryValue, returning the given default when the dictionary
 * itself is null.
 */
namespace MelriLor.Core.Storage;

using System;

public static class DictionaryValueExtensions
{
    public static T SafeGet<T>(this DictionaryValue dict, string key, T defaultValue) where T : IConvertible
    {
        if (dict != null)
        {
            return dict.Get<T>(key, defaultValue);
        } 

        return defaultValue;
    }
}

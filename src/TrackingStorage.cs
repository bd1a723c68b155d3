using Multiversal.Preferences;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Stats are read and written through in-memory caches only. PlayerPrefs is written only by Flush,
/// so anything set since the last Flush is lost if the app quits first.
/// </summary>
public static class TrackingStorage
{
    public const string ROOM_PROGRESS_KEY = "ru:max";
    public const string ENVIRONMENT_PROGRESS_KEY = "eu:max";

    /// <summary>
    /// Get an int from the tracking storage system
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static int GetInt(OverallValue type)
    {
        return GetInt(GetKey(type));
    }

    /// <summary>
    /// Set an int from the tracking storage system
    /// </summary>
    /// <param name="type"></param>
    /// <param name="value"></param>
    public static void SetInt(OverallValue type, int value)
    {
        SetInt(GetKey(type), value);
    }

    /// <summary>
    /// Get an int from the tracking storage system
    /// </summary>
    /// <param name="type"></param>
    /// <param name="sub_index"></param>
    /// <returns></returns>
    public static int GetInt(OverallValue type, string sub_index)
    {
        return GetInt(GetKey(type, sub_index));
    }

    /// <summary>
    /// Set an int from the tracking storage system
    /// </summary>
    /// <param name="type"></param>
    /// <param name="sub_index"></param>
    /// <param name="value"></param>
    public static void SetInt(OverallValue type, string sub_index, int value)
    {
        SetInt(GetKey(type, sub_index), value);
    }

    /// <summary>
    /// Get a float from the tracking storage system
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static float GetFloat(OverallValue type, float defaultValue = 0.0f)
    {
        return GetFloat(GetKey(type), defaultValue);
    }

    /// <summary>
    /// Set a float from the tracking storage system
    /// </summary>
    /// <param name="type"></param>
    /// <param name="value"></param>
    public static void SetFloat(OverallValue type, float value)
    {
        SetFloat(GetKey(type), value);
    }

    /// <summary>
    /// Get a string from the tracking storage system
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static string GetString(OverallValue type)
    {
        return GetString(GetKey(type));
    }

    /// <summary>
    /// Set a string from the tracking storage system
    /// </summary>
    /// <param name="type"></param>
    /// <param name="value"></param>
    public static void SetString(OverallValue type, string value)
    {
        SetString(GetKey(type), value);
    }

    /// <summary>
    /// Get an integer from preferences, tracked by the analytics system using a predefined key
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static int GetInt(string input, int defaultValue = 0)
    {
        string key = GetFinalKey(input);

        // TryGetValue sets value to 0 on a miss, so defaultValue only takes effect through the
        // PlayerPrefs call below.
        int value = defaultValue;

        // The first read of a key caches its value, even when that value is the default. Later
        // reads ignore PlayerPrefs and any other defaultValue, and Flush writes the cached default
        // back.
        if (m_cachedInts.TryGetValue(key, out value) == false)
        {
            value = PlayerPrefs.GetInt(key, defaultValue);
            m_cachedInts[key] = value;
        }

        return value;
    }

    /// <summary>
    /// Set the integer in preferences using the key provided
    /// </summary>
    /// <param name="input"></param>
    /// <param name="value"></param>
    public static void SetInt(string input, int value)
    {
        string key = GetFinalKey(input);
        // Only the cache changes here. The value reaches PlayerPrefs on the next Flush.
        m_cachedInts[key] = value;
    }

    /// <summary>
    /// Get a float from preferences, tracked by the analytics system using a predefined key
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static float GetFloat(string input, float defaultValue = 0.0f)
    {
        string key = GetFinalKey(input);

        float value = defaultValue;

        if (m_cachedFloats.TryGetValue(key, out value) == false)
        {
            value = PlayerPrefs.GetFloat(key, defaultValue);
            m_cachedFloats[key] = value;
        }

        return value;
    }

    /// <summary>
    /// Set the float in preferences using the key provided
    /// </summary>
    /// <param name="input"></param>
    /// <param name="value"></param>
    public static void SetFloat(string input, float value)
    {
        string key = GetFinalKey(input);
        m_cachedFloats[key] = value;
    }

    /// <summary>
    /// Get a double from preferences, tracked by the analytics system using a predefined key
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static double GetDouble(string input, double defaultValue = 0.0)
    {
        string key = GetFinalKey(input);

        double value = defaultValue;

        if (m_cachedDoubles.TryGetValue(key, out value) == false)
        {
            // PlayerPrefs has no double type, so doubles are stored as strings in "R" round-trip
            // format. double.Parse throws if the stored string is not a number.
            value = double.Parse(PlayerPrefs.GetString(key, defaultValue.ToString("R")));
            m_cachedDoubles[key] = value;
        }

        return value;
    }

    /// <summary>
    /// Set a double in preferences using a predefined key
    /// </summary>
    /// <param name="input"></param>
    /// <param name="value"></param>
    public static void SetDouble(string input, double value)
    {
        string key = GetFinalKey(input);
        m_cachedDoubles[key] = value;
    }

    /// <summary>
    /// Get a string from preferences, tracked by the analytics system using a predefined key
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static string GetString(string input)
    {
        string key = GetFinalKey(input);
        string value = string.Empty;

        if (m_cachedStrings.TryGetValue(key, out value) == false)
        {
            // A missing key reads as an empty string, and that empty string is cached and later
            // flushed.
            value = PlayerPrefs.GetString(key);
            m_cachedStrings[key] = value;
        }

        return value;
    }

    /// <summary>
    /// Set a string in preferences using a predefined key
    /// </summary>
    /// <param name="input"></param>
    /// <param name="value"></param>
    public static void SetString(string input, string value)
    {
        string key = GetFinalKey(input);
        m_cachedStrings[key] = value;
    }

    /// <summary>
    /// Force flushes all cached stats to player prefs and saves!
    /// </summary>
    public static void Flush()
    {
		DKCLog.Log( "Flushing TrackingStorage" );

        // Every cached entry is written, including ones that were only read.
        foreach (KeyValuePair<string, float> kvp in m_cachedFloats)
        {
            PlayerPrefs.SetFloat(kvp.Key, kvp.Value);
        }

        foreach (KeyValuePair<string, int> kvp in m_cachedInts)
        {
            PlayerPrefs.SetInt(kvp.Key, kvp.Value);
        }

        foreach (KeyValuePair<string, string> kvp in m_cachedStrings)
        {
            PlayerPrefs.SetString(kvp.Key, kvp.Value);
        }

        // Doubles are written last as strings. If a double and a string share a final key, the
        // double's text is what is saved.
        foreach (KeyValuePair<string, double> kvp in m_cachedDoubles)
        {
            PlayerPrefs.SetString(kvp.Key, kvp.Value.ToString("R"));
        }

        // The caches are not cleared afterwards, so later reads still come from memory.
        PlayerPrefs.Save();
    }

    public static string GetChestKey(Chest chest)
    {
        // The key depends only on the chest type's numeric value. Chests of the same type share
        // one key.
        int id= (int)(chest.Definition.Type);

        return m_chestKeys.GetKey( id );
    }

    public static string GetCollectableKey( string collectableId )
    {
        return m_collectableKeys.GetKey( collectableId );
    }

    //  Returns the preference key used by tracking storage system to internally store the value with given input key
    public static string GetFinalKey( string input )
    {
        return m_fullKeyCache.GetKey( input );
    }

    public static string GetKey( OverallValue type )
    {
        return m_overallValueKeyCache.GetKey((int)type);
    }

    public static string GetKey( OverallValue type, string sub_index )
    {
        return m_valueIndexCache.GetKey( (int)type, sub_index );
    }

    public static string GetOverallCurrencyKey( Currency currency, CurrencyChange change )
    {
        // The key parts are CurrencyAmount (13), then "cs" for Spend and "cg" for any other
        // change, then the currency code. For example, spending SoftCurrency uses 13, "cs" and
        // "sf".
        return m_overallCurrencyKeyCache.GetKey( (int)OverallValue.CurrencyAmount, change != CurrencyChange.Spend ? "cg" : "cs", GetCurrencyKey( currency ) );
    }

    public static string GetOverallChestKey( Chest chest, CurrencyChange change )
    {
        // Uses the same gain and spend split as currencies, with the chest key in place of the
        // currency code.
        return m_overallChestKeyCache.GetKey( (int)OverallValue.CurrencyAmount, change != CurrencyChange.Spend ? "cg" : "cs", GetChestKey( chest ) );
    }

    public static string GetOverallCollectableKey( string collectableId, CurrencyChange change )
    {
        // Uses the same gain and spend split, with the collectable key as the last part.
        return m_overallCollectableKeyCache.GetKey( (int)OverallValue.CurrencyAmount, change != CurrencyChange.Spend ? "cg" : "cs", GetCollectableKey( collectableId ) );
    }

    //
    //  None exposed members
    //
    public enum OverallValue
    {
        /// <summary>
        /// These numbers go into stored keys through an int cast. Renumbering a member orphans its
        /// saved stats.
        /// </summary>
        PurchaseCount = 10,
        PurchaseAmount = 11,
        PurchaseCurrency = 12,
        CurrencyAmount = 13,

        PlayerProgress = 20,    //Current room index
        Performance = 30,       //Current performance /second

        LevelEnds = 40,         //Tracks the number of time a player's reached the end of a raid level
        LevelStarts = 50,       //Track the number of time a player's entered the raid levels

        RaidStartsThisEnvironment = 55, // Track the number of time a player's entered the raid levels this environment

        Playtime = 60,          //Tracks the total playtime as per the past how many mins

        Sessions = 110,           //Current number of times played
        ActiveDays = 120,         //Current number of days active
        LastActiveDay = 130       //Last day the player was active
    }

    public enum CurrencyChange
    {
        Gain,
        Spend,
    }

    /// <summary>
    /// Entries are never removed, so each key stays cached for the life of the app.
    /// </summary>
    private static Dictionary<string, float> m_cachedFloats = new Dictionary<string, float>();
    private static Dictionary<string, string> m_cachedStrings = new Dictionary<string, string>();
    private static Dictionary<string, int> m_cachedInts = new Dictionary<string, int>();
    private static Dictionary<string, double> m_cachedDoubles = new Dictionary<string, double>();

    private static KeyCache<int> m_chestKeys = new KeyCache<int>( "ch" );
    private static KeyCache<string> m_collectableKeys = new KeyCache<string>( "ga" );
    private static KeyCache<string> m_fullKeyCache = new KeyCache<string>( "tr:" );
    private static KeyCache<int> m_overallValueKeyCache = new KeyCache<int>( "" );
    private static KeyCache<int,string> m_valueIndexCache = new KeyCache<int,string>( "", ":" );
    private static KeyCache<int,string,string> m_overallCurrencyKeyCache = new KeyCache<int,string,string>( "ov:", ":" );
    private static KeyCache<int,string,string> m_overallChestKeyCache = new KeyCache<int,string,string>( "ov:", ":" );
    private static KeyCache<int,string,string> m_overallCollectableKeyCache = new KeyCache<int,string,string>( "ov:", ":" );

    private static string GetCurrencyKey( Currency currency )
    {
        switch( currency )
        {
            case Currency.SoftCurrency:
                return "sf";
            case Currency.PremiumCurrency:
                return "pm";
            case Currency.PrestigeCurrency:
                return "pr";
        }

        // Any other currency gets an empty code, so all such currencies share one overall key.
        return string.Empty;
    }
}

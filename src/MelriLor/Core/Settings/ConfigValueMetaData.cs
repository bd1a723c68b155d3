using System;

namespace MelriLor.Core.Settings
{
    /// <summary>
    /// Names an option of a config value and the build setting that holds its value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ConfigValueMetaData : Attribute
    {
        public readonly string Name;
        public readonly string Key;

        public ConfigValueMetaData(string name, string key)
        {
            Name = name;
            Key = key;
        }
    }
}

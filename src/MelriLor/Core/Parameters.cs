using System;
using System.Globalization;
using UnityEngine;

namespace MelriLor.Core
{
    /// <summary>
    /// What the game reports about the app and the device.
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// Flags of suspicious findings, added to by the cheat checks.
        /// </summary>
        public static int SecurityScore { get; set; }

        public static string AppVersion { get { return UnityEngine.Application.version; } }
        public static int AppVersionCode
        {
            get
            {
                var version = new Version(AppVersion);
                return version.Major * 10000 + version.Minor * 100 + Math.Max(0, version.Build);
            }
        }
        public static string OS { get { return UnityEngine.Application.platform.ToString(); } }
        public static string OsVersion { get { return Environment.OSVersion.VersionString; } }
        public static string DeviceName { get { return Environment.MachineName; } }
        public static string DeviceType { get { return "Handheld"; } }
        public static string Carrier { get { return string.Empty; } }
        public static string Language { get { return UnityEngine.Application.systemLanguage.ToString(); } }
        public static string Locale { get { return CultureInfo.CurrentCulture.Name; } }

        /// <summary>
        /// This install's identifier, made once and kept in PlayerPrefs.
        /// </summary>
        public static string UDID
        {
            get
            {
                string udid = PlayerPrefs.GetString("udid", null);
                if (string.IsNullOrEmpty(udid))
                {
                    udid = Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString("udid", udid);
                    PlayerPrefs.Save();
                }
                return udid;
            }
        }
    }
}

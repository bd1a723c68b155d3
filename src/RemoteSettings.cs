/*
 * Serialized asset holding profile backup, reporting and verification switches for each platform.
 */
using UnityEngine;

public class RemoteSettings : ScriptableObject
{
    [SerializeField] PlatformSettings m_androidSettings;
    [SerializeField] PlatformSettings m_iosSettings;

    /// <summary>
    /// Always returns the Android settings. The iOS field is not read by this code.
    /// </summary>
    public PlatformSettings Settings { get { return m_androidSettings; } }

    [System.Serializable]
    public class PlatformSettings
    {
        [SerializeField] bool m_submitProfileUpdates;
        [SerializeField] bool m_submitProfileLoss;
        /// <summary>
        /// Backup saving and remote verification default to on, and both reporting switches default
        /// to off.
        /// </summary>
        [SerializeField] bool m_saveProfileBackup = true;
        [SerializeField] bool m_remoteVerification = true;

        public bool IsSavingProfileBackup            { get { return m_saveProfileBackup; } }
        public bool IsReportingProfileLossEnabled    { get { return m_submitProfileLoss; } }
        public bool IsReportingProfileUpdatesEnabled { get { return m_submitProfileUpdates; } }
        public bool IsRemoteVerificationEnabled      { get { return m_remoteVerification; } }
    }
}

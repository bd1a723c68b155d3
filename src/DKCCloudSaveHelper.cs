using System;
using MelriLor.CloudSave;
using UnityEngine;

/// <summary>
/// Holds the cloud conflict waiting for the player: when the device's save and the cloud's
/// differ, CloudConflictPopup shows both and hands the one chosen to the conflict's callback.
/// </summary>
public class DKCCloudSaveHelper : MonoBehaviour
{
    public class CloudConflict
    {
        public CloudConflict(CloudProfile localProfile, CloudProfile serverProfile, Action<CloudProfile> onSelectedCallback)
        {
            LocalProfile = localProfile;
            ServerProfile = serverProfile;
            OnSelectedCallback = onSelectedCallback;
        }

        public CloudProfile LocalProfile { get; private set; }
        public CloudProfile ServerProfile { get; private set; }
        public Action<CloudProfile> OnSelectedCallback { get; private set; }
    }

    /// <summary>
    /// Null while no conflict waits.
    /// </summary>
    public CloudConflict CurrentConflict { get; set; }
}

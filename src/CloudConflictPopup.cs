/*
 * Lets the player settle a cloud save conflict by choosing the device or the cloud profile. Awake
 * reads the current conflict and shows both profiles. Choosing one stores it, sets the confirm
 * title and opens a confirmation panel for it. ConfirmSelection then hands the stored profile to
 * the conflict's callback and closes the popup.
 */
using MelriLor;
using MelriLor.CloudSave;
using MelriLor.Core;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class CloudConflictPopup : Popup
{
    [SerializeField]
    CloudProfileUI m_localUI;

    [SerializeField]
    CloudProfileUI m_serverUI;

    [SerializeField]
    CloudProfileUI m_confirmUI;

    [SerializeField]
    GameObject m_confirmationPop;

    [SerializeField]
    Text m_confirmTitle;

    DKCCloudSaveHelper.CloudConflict m_conflict;

    CloudProfile m_selectedProfile;

    protected override void Awake()
    {
        base.Awake();

        m_conflict = SingletonInstance<DKCCloudSaveHelper>.Instance.CurrentConflict;
        // Without a conflict there is nothing to show, so the popup logs and closes before
        // touching the profile widgets.
        if(m_conflict == null)
        {
            UnityEngine.Debug.LogError("CloudConflictPopup opened with no active conflict!");
            Close();
            return;
        }

        m_localUI.SetProfile(m_conflict.LocalProfile);
        m_serverUI.SetProfile(m_conflict.ServerProfile);
    }

    public void SelectLocalSave()
    {
        DKCLog.Log("Selected local save");

        m_confirmTitle.SetLocalisedTextParams(Singleton<Localisation>.Instance.Translate("CLOUD_PROFILE_CONFLICT_DEVICE"));
        OpenConfirm(m_conflict.LocalProfile);
    }

    public void SelectCloudSave()
    {
        DKCLog.Log("Selected cloud save");

        m_confirmTitle.SetLocalisedTextParams(Singleton<Localisation>.Instance.Translate("CLOUD_PROFILE_CONFLICT_CLOUD"));
        OpenConfirm(m_conflict.ServerProfile);
    }

    void OpenConfirm(CloudProfile profile)
    {
        m_selectedProfile = profile;
        m_confirmUI.SetProfile(profile);
        m_confirmationPop.Show();
    }

    public void CloseConfirm()
    {
        m_selectedProfile = null;
        m_confirmationPop.Hide();
    }

    public void ConfirmSelection()
    {
        m_conflict.OnSelectedCallback(m_selectedProfile);
        Close();
    }

    /// <summary>
    /// Back dismisses the confirmation panel only when it is open and does nothing else here; it
    /// returns true either way.
    /// </summary>
    public override bool BackPressed()
    {
        if(m_confirmationPop.activeSelf)
        {
            CloseConfirm();
        }
        return true;
    }
}

/*
 * Popup shown for a lack of raid keys. It plays the open sound each time it is enabled. Its store
 * action queues the keys position for the PvP hub, closes itself at once and then opens the PvP
 * hub popup.
 */
using UnityEngine;

//------------------------------------------------------------------------------
// NotEnoughRaidKeysPopup
//------------------------------------------------------------------------------
public class NotEnoughRaidKeysPopup : Popup
{
    //--------------------------------------------------------------------------
    void OnEnable()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType( SFXAudioKey.UI_Generic_PopupOpen );
    }

    //--------------------------------------------------------------------------
    public void _Store()
    {
        ManagerCollection.Get<PurchaseManager>().SetQueuePvpScoreState( PurchaseManager.PVPHubPosition.Keys );
        CloseNow();

        ManagerCollection.Get<SceneTransitionManager>().ShowPopup( PopupType.PvPHub );
    }
}

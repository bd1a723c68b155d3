using UnityEngine;

/// <summary>
/// The screen over the dungeon while the player arranges the defence other players attack; Done
/// ends that setup, goes back to the defence against audits and uploads the dungeon.
/// </summary>
public class PVPDefenseSetupUI : MonoBehaviour
{
    public void DoneClicked()
    {
        DefenseSetupManager manager = ManagerCollection.Get<DefenseSetupManager>();
        manager.ChangeActiveSetupType(DefenseSetupType.OwnAuditDefense);
        gameObject.SetActive(false);
        manager.ShowCurrentSetup();
        ManagerCollection.Get<OnlineServiceManager>().SubmitDungeonState();
    }
}

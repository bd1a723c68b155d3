using UnityEngine;

/// <summary>
/// The screen over the dungeon while the player arranges the defence other players attack; Done
/// ends that setup and goes back to the defence against audits.
/// </summary>
public class PVPDefenseSetupUI : MonoBehaviour
{
    public void DoneClicked()
    {
        ManagerCollection.Get<DefenseSetupManager>().ChangeActiveSetupType(DefenseSetupType.OwnAuditDefense);
        gameObject.SetActive(false);
    }
}

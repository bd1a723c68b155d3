using UnityEngine;

/// <summary>
/// The overlay shown over a PvP raid; RaidManager holds its prefab.
/// </summary>
public class PVPRaidUI : MonoBehaviour
{
}

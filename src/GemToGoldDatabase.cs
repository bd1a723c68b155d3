using UnityEngine;

/// <summary>
/// The table of gold bought with gems, loaded by PurchaseManager (Data/GemToGoldDatabase).
/// </summary>
public class GemToGoldDatabase : ScriptableObject
{
}

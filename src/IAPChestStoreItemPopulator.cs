using UnityEngine;

/// <summary>
/// The store item of a chest sold for real money, as the limited-time offer popup shows it.
/// </summary>
public class IAPChestStoreItemPopulator : MonoBehaviour
{
}

using UnityEngine;

/// <summary>
/// A badge on a button or tab; BadgeUI shows at most one of its badges by activating its object.
/// </summary>
public class Badge : MonoBehaviour
{
}

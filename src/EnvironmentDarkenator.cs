using UnityEngine;

/// <summary>
/// The shade over a room that is not bought yet.
/// </summary>
public class EnvironmentDarkenator : MonoBehaviour
{
    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}

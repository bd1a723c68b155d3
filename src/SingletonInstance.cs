using UnityEngine;

/// <summary>
/// A MonoBehaviour with one instance in the scene, found on first use.
/// </summary>
public class SingletonInstance<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = ManagerCollection.Get<T>() ?? Object.FindObjectOfType<T>();
            }
            return s_instance;
        }
    }

    public static bool Exists
    {
        get { return Instance != null; }
    }
}

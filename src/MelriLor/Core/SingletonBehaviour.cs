using UnityEngine;

namespace MelriLor.Core
{
    /// <summary>
    /// A MonoBehaviour with one instance, made on its own GameObject when first asked for.
    /// </summary>
    public class SingletonBehaviour<T> : Singleton<T> where T : MonoBehaviour
    {
    }
}

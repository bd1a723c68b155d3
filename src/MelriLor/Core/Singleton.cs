/*
 * Gives each MonoBehaviour type T one shared instance: Instance tries the cached field, then
 * ManagerCollection, then the scene, and only then adds T to a new GameObject named after it.
 */
using UnityEngine;

namespace MelriLor.Core
{
    /// <summary>
    /// A MonoBehaviour with one instance, made on its own GameObject when first asked for.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T s_instance;

        public static bool Exists
        {
            get { return s_instance != null || Object.FindObjectOfType<T>() != null; }
        }

        public static T Instance
        {
            get
            {
                // Unity's == counts a destroyed instance as null, so it is looked up again.
                if (s_instance == null)
                {
                    s_instance = ManagerCollection.Get<T>() ?? Object.FindObjectOfType<T>();
                }
                if (s_instance == null)
                {
                    s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return s_instance;
            }
        }
    }
}

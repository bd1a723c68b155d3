/*
 * MonoBehaviour whose Awake, Start and OnDestroy are all empty, so attaching it has no effect.
 */
namespace MelriLor.Notifications.Component
{    
    using UnityEngine;    
    public class LocalNotificationsComponent : MonoBehaviour
    {        
        void Awake()
        {            
        }

        void Start ()
        {            
        }

        void OnDestroy()
        {
        }
    }
}

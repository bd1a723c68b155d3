using UnityEngine;

namespace MelriLor.UI
{
    /// <summary>
    /// Marks a button whose presses play the UI button sound.
    /// </summary>
    public class ButtonSoundTrigger : MonoBehaviour
    {
    }
}

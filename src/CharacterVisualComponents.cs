using UnityEngine;

/// <summary>
/// The parts of a monster's or trap's visual prefab that code drives.
/// </summary>
public class CharacterVisualComponents : MonoBehaviour
{
    [SerializeField]
    private CharacterAnimator m_animator;

    public CharacterAnimator Animator
    {
        get { return m_animator; }
    }
}

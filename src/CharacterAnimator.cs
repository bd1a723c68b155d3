using UnityEngine;

/// <summary>
/// Drives the Animator of a monster's or trap's visual by its states and its "Trigger" parameter.
/// </summary>
public class CharacterAnimator : MonoBehaviour
{
    [SerializeField]
    private Animator m_animator;

    public bool IsCurrentState(string stateName)
    {
        return m_animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
    }

    public void Trigger()
    {
        m_animator.SetTrigger("Trigger");
    }
}

/*
 * Sets the animator bool on_revealed once the attached state's normalised time reaches 1, meaning
 * it has played through, and clears it on exit so each new entry starts false.
 */
using MelriLor.Core;
using UnityEngine;

public class ChestRevealAnimationBehaviour : StateMachineBehaviour
{
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.normalizedTime >= 1.0f)
        {
            animator.SetBool("on_revealed", true);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("on_revealed", false);
    }
}

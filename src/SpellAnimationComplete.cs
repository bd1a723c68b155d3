using UnityEngine;

/// <summary>
/// Put on the last state of a spell visual's animation: leaving that state ends the visual.
/// </summary>
public class SpellAnimationComplete : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		SpellVisual visual = animator.GetComponentInParent<SpellVisual>();
		if (visual != null)
		{
			visual.OnSpellAnimationFinished();
		}
	}
}

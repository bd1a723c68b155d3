/*
 * Impact effect that stores its raid environment index and, when its animation finishes, raises
 * the raid manager's impact-removed callback with itself if one is set.
 */
using UnityEngine;

public class RaidProjectileImpact : MonoBehaviour, IAnimationStateCompleteListener
{
	private int m_raidEnvironmentIndex;

	public int EnvironmentIndex => m_raidEnvironmentIndex;

	public void Initialise(int raidEnvironment)
	{
		m_raidEnvironmentIndex = raidEnvironment;
	}

	public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (ManagerCollection.Get<RaidManager>().OnProjectileImpactRemoved != null)
		{
			ManagerCollection.Get<RaidManager>().OnProjectileImpactRemoved(this);
		}
	}
}

/*
 * Plays a two-phase environment transition animation and switches the current environment between
 * the phases. A Transition call activates the object and fires a trigger; when a first-phase state
 * completes, the environment index steps forward or back, and when a second-phase state completes,
 * the object hides again.
 */
using UnityEngine;
using Clicker.Core;

public class EnvironmentTransitionAnimator : SingletonInstance<EnvironmentTransitionAnimator>, IAnimationStateCompleteListener
{
	private enum Direction
	{
		Left,
		Right
	}

	[SerializeField] private Animator m_animator;

	public System.Action OnTransitioning;

	public bool IsTransitioning { get { return m_isTransitioning; } }
	private bool m_isTransitioning = false;

	void Awake()
	{
		s_instance = this;
		
		gameObject.SetActive(false);
	}

	public void TransitionLeft()
	{
		Transition(Direction.Left);
	}

	public void TransitionRight()
	{
		Transition(Direction.Right);
	}

	void Transition( Direction direction )
	{
		if( m_isTransitioning )
		{
			return;
		}
		gameObject.SetActive( true );

		// Direction is mapped crosswise: Left fires the Right01 trigger, Right fires Left01.
		m_animator.SetTrigger( direction == Direction.Left ? "Right01" : "Left01" );
		
		m_isTransitioning = true;
	}

	public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		var generatorMgr = ManagerCollection.Get<CurrencyGeneratorManager>();

		if ( stateInfo.IsName( "Left01" ) )
		{
			int env = ( EnvironmentManager.CurrentEnvironmentIndex + 1 ) % generatorMgr.MaxGeneratorGroups; 
			SingletonInstance< EnvironmentManager >.Instance.ChangeEnvironment( env );
		}
		else if ( stateInfo.IsName( "Right01" ) )
		{
			// Adding the group count keeps the result non-negative: with 5 groups, index 0 goes to
			// 4.
			int env = ( EnvironmentManager.CurrentEnvironmentIndex - 1 + generatorMgr.MaxGeneratorGroups ) % generatorMgr.MaxGeneratorGroups;
			SingletonInstance< EnvironmentManager >.Instance.ChangeEnvironment( env );
		}
		else if ( stateInfo.IsName( "Left02" ) || stateInfo.IsName( "Right02" ) )
		{
			gameObject.SetActive( false );
		}

		m_isTransitioning = false;
	}
}

using System.Collections;
using UnityEngine;

/// <summary>
/// Waits until a condition holds. The upgrade count starts again from zero when the wait begins.
/// </summary>
public class TutorialWaitForConditionAction : TutorialAction
{
	private readonly TutorialCondition m_condition;
	private Coroutine m_wait;

	public TutorialWaitForConditionAction(TutorialCondition condition)
	{
		m_condition = condition;
	}

	public override void Perform()
	{
		TutorialManager manager = ManagerCollection.Get<TutorialManager>();
		manager.Stats.ResetCount();
		m_wait = manager.StartCoroutine(Wait());
	}

	private IEnumerator Wait()
	{
		yield return new WaitUntil(m_condition.IsConditionMet);
		m_wait = null;
		Complete();
	}

	public override void TidyUp()
	{
		if (m_wait != null)
		{
			ManagerCollection.Get<TutorialManager>().StopCoroutine(m_wait);
			m_wait = null;
		}
	}
}

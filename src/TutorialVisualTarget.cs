/*
 * Registers this object in TutorialTargets under its id while it is enabled, so views can find it.
 * SetTargetId removes the old registration first and registers under the new id only while the
 * object is active and enabled.
 */
using UnityEngine;

public class TutorialVisualTarget : MonoBehaviour
{
	[SerializeField] private string m_targetId = string.Empty;

	public string TargetId{ get { return m_targetId; }}

	public void SetTargetId(string targetId)
	{
		TutorialTargets.RemoveTarget(this);
		m_targetId = targetId;
		
		if (isActiveAndEnabled)
		{
			AddToTargets();
		}
	}

	private void OnEnable()
	{
		if (!string.IsNullOrEmpty(m_targetId))
		{
			AddToTargets();
		}
	}

	private void OnDisable()
	{
		if (!string.IsNullOrEmpty(m_targetId))
		{
			TutorialTargets.RemoveTarget(this);
		}
	}

	private void AddToTargets()
	{
		TutorialTargets.AddTarget(this);
	}
}

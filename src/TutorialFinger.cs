/*
 * Places a finger indicator just above or below the centre of a tutorial target, rotated to point
 * toward it.
 */
using UnityEngine;

public class TutorialFinger : ATutorialView
{
	[SerializeField] private RectTransform m_fingerPositioner;
	[SerializeField] private RectTransform m_fingerRotator;

	public void Show(FingerDirection direction, string targetId)
	{
		gameObject.SetActive(true);
		Vector2 pos;
		Vector2 size;
		
		GetTargetRect(targetId, out pos, out size);

		// Despite its name, this value is the target's centre. For example, pos (100,200) and size
		// (90,60) give centre (145,230) and offset about (30,20), so PointDown sits at (145,250)
		// and PointUp at (145,210). A direction not handled by the switch leaves the finger where
		// it was.
		Vector2 targetTop = pos + size * 0.5f;
		Vector2 indicatorOffset = size * 0.5f * 0.6667f;

		switch (direction)
		{
			case FingerDirection.PointDown:
				m_fingerRotator.rotation = Quaternion.identity;
				m_fingerPositioner.anchoredPosition = targetTop + new Vector2(0, indicatorOffset.y);
				break;
			case FingerDirection.PointUp:
				m_fingerRotator.rotation = Quaternion.Euler(0, 0, 180f);
				m_fingerPositioner.anchoredPosition = targetTop - new Vector2(0, indicatorOffset.y);
				break;
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}

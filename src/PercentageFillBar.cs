/*
 * Resizes a fill rect to a fraction of a bounds rect along the enabled axes, keeping each disabled
 * axis at the fill's current size.
 */
using UnityEngine;

public class PercentageFillBar : MonoBehaviour
{
	[SerializeField]
	private bool m_horizontalFill;

	[SerializeField]
	private bool m_verticalFill;

	[SerializeField]
	private RectTransform m_fillImage;

	[SerializeField]
	private RectTransform m_boundsRect;

	public void SetPercentage(float percent)
	{
		// Input is clamped to 0..1, so a bounds width of 200 gives 50 at 0.25 and 200 at 1.5.
		percent = Mathf.Clamp01(percent);
		Vector2 sizeDelta = m_boundsRect.sizeDelta;
		if (m_horizontalFill)
		{
			sizeDelta.x *= percent;
		}
		else
		{
			Vector2 sizeDelta2 = m_fillImage.sizeDelta;
			sizeDelta.x = sizeDelta2.x;
		}
		if (m_verticalFill)
		{
			sizeDelta.y *= percent;
		}
		else
		{
			sizeDelta.y = m_fillImage.sizeDelta.y;
		}
		m_fillImage.sizeDelta = sizeDelta;
	}
}

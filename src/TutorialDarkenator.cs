/*
 * Cuts one or two holes in a darkening overlay over tutorial targets. Each hole is the target
 * rectangle from GetTargetRect, enlarged by m_borderPadding on every side.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialDarkenator : ATutorialView
{
	[SerializeField] private RectTransform m_darkenatorHole;
	[SerializeField] private RectTransform m_darkenatorHole2;

	[SerializeField] private float m_borderPadding= 50;
	
	public void Show(string targetId, string targetId2 = null)
	{
		gameObject.SetActive(true);

		Vector2 pos;
		Vector2 size;
		
		GetTargetRect(targetId, out pos, out size);
		// For example, pos (100,200) and size (80,40) with padding 50 become pos (50,150) and size
		// (180,140).
		pos.x -= m_borderPadding;
		pos.y -= m_borderPadding;
		size.x += m_borderPadding*2;
		size.y += m_borderPadding*2;
		
		m_darkenatorHole.anchoredPosition = pos;
		m_darkenatorHole.sizeDelta = size;

		// The second hole is used only when a second id is given; otherwise it is hidden so an
		// earlier placement does not stay on screen.
		if (!string.IsNullOrEmpty(targetId2))
		{
			m_darkenatorHole2.Show();
			
			GetTargetRect(targetId2, out pos, out size);
			pos.x -= m_borderPadding;
			pos.y -= m_borderPadding;
			size.x += m_borderPadding * 2;
			size.y += m_borderPadding * 2;

			m_darkenatorHole2.anchoredPosition = pos;
			m_darkenatorHole2.sizeDelta = size;
		}
		else
		{
			m_darkenatorHole2.Hide();
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}

/*
 * Front end for the popup, darkenator and finger views, which TutorialViewReferences hands over in
 * its Awake; SetViews must run before any other call. OverrideInteraction registers a target's hit
 * areas as overrides, turns off the nearest enclosing scroll rects while recording them, and stops
 * environment scrolling. ResetOverrides turns the recorded components back on and clears the
 * overrides and the back-button permission.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialViewController
{
	private TutorialViewReferences m_views;

	private bool m_isBackButtonAllowed;
	private bool m_areOverridesActive = false;
	private List<MonoBehaviour> m_disabledElements = new List<MonoBehaviour>();
	
	public bool IsBackButtonAllowed{ get { return m_isBackButtonAllowed; }}
	public bool AreOverridesActive{ get { return m_areOverridesActive; }}

	public void SetViews(TutorialViewReferences views)
	{
		m_views = views;
	}

	public bool BackPressed()
	{
		// A back press is handled only while the popup is active, because of short-circuit
		// evaluation.
		return m_views.Popup.isActiveAndEnabled && m_views.Popup.BackPressed();
	}

	public void ShowPopup()
	{
		// Show pops the next queued line, so calling it while the popup is open would skip a line.
		if (!m_views.Popup.Open)
		{
			m_views.Popup.Show();			
		}
	}

	public void HidePopup()
	{
		m_views.Popup.Hide();
	}

	public void Darkenate(string targetId, string targetId2 = null)
	{
		m_views.Darkenator.Show(targetId, targetId2);
	}

	public void HideDarkenator()
	{
		m_views.Darkenator.Hide();
	}
	
	public void OverrideInteraction(string targetId)
	{
		TutorialVisualTarget target = TutorialTargets.GetTarget(targetId);
		if (target == null)
		{
			DKCLog.Error("TutorialViewController.OverrideInteraction: Could not find tutorial visual target! Target id: " + targetId);
			return;
		}
		
		HitArea[] hitAreas = target.GetComponentsInChildren<HitArea>();
		for (int i = 0; i < hitAreas.Length; ++i)
		{
			HitAreaRegistry.Instance.RegisterOverrideHitArea(hitAreas[i]);	
		}

		// GetComponentInParent also checks the target's own object, so a scroll rect on the target
		// itself is turned off.
		DisableTypeInParent<SproingyScrollRect>(target.gameObject);
		DisableTypeInParent<UnityEngine.UI.ScrollRect>(target.gameObject);
		
		SingletonInstance<EnvironmentManager>.Instance.ScrollRect.enabled = true;
		SingletonInstance<EnvironmentManager>.Instance.SetScrollEnabled(false);

		m_areOverridesActive = true;
	}
	
	public void ResetOverrides()
	{
		RestoreDisabledElements();
		
		SingletonInstance<EnvironmentManager>.Instance.SetScrollEnabled(true);
		
		HitAreaRegistry.Instance.ClearOverrides();
		
		m_areOverridesActive = false;
		
		// ResetOverrides also revokes any back-button permission set through
		// SetBackButtonOverride.
		m_isBackButtonAllowed = false;
	}

	public void SetBackButtonOverride(bool isBackButtonAllowed)
	{
		m_isBackButtonAllowed = isBackButtonAllowed;
	}
	
	private void DisableTypeInParent<T>(GameObject target) where T : MonoBehaviour
	{
		T comp = target.GetComponentInParent<T>();
		// Only components that were enabled are recorded, so a restore never turns on one that was
		// already off.
		if (comp != null && comp.enabled)
		{
			comp.enabled = false;
			m_disabledElements.Add(comp);
		}
	}
	
	private void RestoreDisabledElements()
	{
		for (int i = 0; i < m_disabledElements.Count; ++i)
		{
			// Recorded components that have been destroyed since are skipped.
			if (m_disabledElements[i] != null)
			{
				m_disabledElements[i].enabled = true;
			}
		}
		
		m_disabledElements.Clear();
	}

	public void Finger(FingerDirection direction, string targetId)
	{
		m_views.Finger.Show(direction, targetId);
	}

	public void HideFinger()
	{
		m_views.Finger.Hide();
	}
}

/*
 * Holds the scene's environment, UI and iPhoneX cameras plus the main canvas as a singleton. At
 * startup, when the screen's safe area is smaller than the screen, it fits the two main cameras'
 * viewports to the safe area and enables the third camera.
 */
using UnityEngine;

public class Cameras : SingletonInstance<Cameras>
{
	[SerializeField] Camera m_environmentCamera;
	[SerializeField] Camera m_uiCamera;
	[SerializeField] Camera m_iPhoneXCamera;

	[SerializeField] Canvas m_mainCanvas;

	void Start()
	{
		Rect safeArea = Screen.safeArea;
		float paddingTop = 1f - (safeArea.yMax / Screen.height);
		// paddingBottom ends up as the safe area's height fraction: with height 2436, yMin 102 and
		// yMax 2292, top padding is about 0.059 and this is about 0.899.
		float paddingBottom = 1f - (((safeArea.yMin) / Screen.height) + paddingTop);
		if (paddingTop > 0.0f || paddingBottom < 1.0f)
		{
			m_environmentCamera.rect = new Rect(0f, safeArea.yMin / Screen.height, 1f, paddingBottom);
			m_uiCamera.rect = new Rect(0f, safeArea.yMin / Screen.height, 1f, paddingBottom);
			m_iPhoneXCamera.gameObject.SetActive(true);
		}
	}

	public Camera EnvironmentCamera
	{
		get
		{
			if (m_environmentCamera == null)
			{
				DKCLog.Warning("EnvironmentCamera not set up in Cameras");
			}
			return m_environmentCamera;
		}
	}

	public Camera UICamera
	{
		get
		{
			if (m_uiCamera == null)
			{
				DKCLog.Warning("UICamera not set up in Cameras");
			}
			return m_uiCamera;
		}
	}

	public Camera IPhoneXCamera
	{
		get
		{
			if (m_iPhoneXCamera == null)
			{
				DKCLog.Warning("IPhoneXCamera not set up in Cameras");
			}
			return m_iPhoneXCamera;
		}
	}

	public Canvas MainCanvas
	{
		get
		{
			if (m_mainCanvas == null)
			{
				DKCLog.Warning("MainCanvas not set up in Cameras. A FindGameObjectWithTag was used to find it :( Please fix.");
				// Fallback lookup by tag; a found canvas is cached so later calls skip the search.
				GameObject go = GameObject.FindGameObjectWithTag("MainCanvas");
				if (go != null)
				{
					m_mainCanvas = go.GetComponent<Canvas>();
				}
			}
			return m_mainCanvas;
		}
	}
}

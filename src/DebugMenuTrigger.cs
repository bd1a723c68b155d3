/*
 * Shows and hides the debug menu containers. Start hides every container and clears the shared
 * enabled flag. Each Toggle flips that flag, applies it to all containers and then calls
 * RefreshAll.
 */
using System;
using System.Collections.Generic;

using MelriLor.Core;
using MelriLor.Core.Storage;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class DebugMenuTrigger : MonoBehaviour
{
	private const int Threshold = 4;

	public event Action<bool> OnDebugMenuEnabled;

	[SerializeField]
	private List<GameObject> m_containers;

	private int m_numFingers;

	private bool m_enabled;

	private void Awake()
	{
		this.gameObject.SetActive(true);
	}

	private void Start()
	{
		for (int i = 0; i < m_containers.Count; i++) {
			m_containers[i].SetActive(false);
		}

		m_enabled = false;
	}

	private void Update()
	{
	}

	public void RefreshAll()
	{
	}

	int GetNumFingers()
	{
		// Counts touches in the Began, Moved or Stationary phases. Touches that Ended or were
		// Canceled this frame are left out.
		int interferingTouches = 0;

		for (int i = 0; i < Input.touchCount; ++i) {
			Touch touch = Input.GetTouch(i);

			if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled) {
				interferingTouches++;
			}
		}

		return interferingTouches;
	}

	public void Toggle()
	{
		m_enabled = !m_enabled;

		for (int i = 0; i < m_containers.Count; i++) {
			m_containers[i].SetActive(m_enabled);
		}

		RefreshAll();
	}
}

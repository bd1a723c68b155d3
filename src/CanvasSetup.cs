/*
 * On Awake, switches this canvas to camera space, renders it with the shared UI camera and copies
 * the main canvas's sorting layer; without a UI camera, worldCamera stays unassigned.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class CanvasSetup : MonoBehaviour
{
	private Canvas m_canvas;

	private void Awake()
	{
		m_canvas = GetComponent<Canvas>();
		if (m_canvas != null)
		{
			m_canvas.renderMode = RenderMode.ScreenSpaceCamera;

			var cameras = SingletonInstance<Cameras>.Instance;
			if (cameras != null && cameras.UICamera != null)
			{
				m_canvas.worldCamera = cameras.UICamera;

				if (cameras.MainCanvas != null)
				{
					m_canvas.sortingLayerName = cameras.MainCanvas.sortingLayerName;
				}
			}
		}
	}
}

/*
 * Finds a registered tutorial target and turns its on-screen rectangle into a position and size in
 * the units of m_bounds, for views that draw over the target. The target's world corners go
 * through the camera of its canvas into viewport space (0 to 1) and are then scaled by the bounds
 * size.
 */
using UnityEngine;

public abstract class ATutorialView : MonoBehaviour
{
	[SerializeField] private RectTransform m_bounds;

	private Vector3[] worldCornerCache = new Vector3[4];
	private Vector2[] screenpointCache = new Vector2[4];
	
	protected void GetTargetRect(string targetId, out Vector2 position, out Vector2 size)
	{
		TutorialVisualTarget target = TutorialTargets.GetTarget(targetId);
		if(target == null)
		{
			DKCLog.Error("Could not find "+targetId);
			Fabric.Crashlytics.Crashlytics.RecordCustomException("NullReferenceException", "No tutorial visual target was found: " + targetId, new System.Diagnostics.StackTrace());
			position = Vector2.zero;
			// If the target is missing, the fallback is position zero and a 1000 by 1000 size, and
			// an error is also recorded.
			size = Vector2.one*1000.0f;
			return;
		}
		
		RectTransform source = target.transform as RectTransform;
		source.GetWorldCorners(worldCornerCache);

		Vector2 viewportSize = m_bounds.rect.size;

		Canvas sourceCanvas = source.GetComponentInParent<Canvas>();
		if (sourceCanvas == null)
		{
			Fabric.Crashlytics.Crashlytics.RecordCustomException("NullReferenceException", "No canvas found on target: " + targetId, new System.Diagnostics.StackTrace());
			position = Vector2.zero;
			size = Vector2.one * 1000.0f;
			return;
		}
		
		Camera camera = sourceCanvas.worldCamera;
		for (int i = 0; i < 4; ++i)
		{
			Vector2 screenPos = camera.WorldToViewportPoint(worldCornerCache[i]);
			screenpointCache[i] = screenPos;
		}
		
		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order, so
		// corner 0 gives the position and corner 2 minus corner 0 gives the size. For example,
		// with bounds 1080x1920 and viewport corners (0.25,0.5) and (0.75,0.6), the position is
		// (270,960) and the size is (540,192).
		position = screenpointCache[0];
		position.x *= viewportSize.x;
		position.y *= viewportSize.y;
		
		size = screenpointCache[2] - screenpointCache[0];
		size.x *= viewportSize.x;
		size.y *= viewportSize.y;
	}
}

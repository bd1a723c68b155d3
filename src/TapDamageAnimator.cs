/*
 * Cycles through a set of images, showing one at a time for a fixed time; each PlayNext call hides
 * the current image and shows the next, wrapping to the first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class TapDamageAnimator : MonoBehaviour
{
	[SerializeField]
	private Image[] m_images = null;
	[SerializeField]
	private Animation[] m_animations = null;
	[SerializeField]
	private float m_visibleSeconds = 0.5f;

	/// <summary>
	/// -1 means nothing is shown; otherwise an index into m_images.
	/// </summary>
	private int m_displaying = -1;

	public bool Visible { get { return m_displaying != -1; } }

	public int PlayNext(int previousIndex)
	{
		// Stops a pending hide timer so it cannot hide or clear the new image.
		StopAllCoroutines();

		int index = previousIndex + 1;
		// With 3 images, previousIndex 2 gives 3, which wraps to 0; -1 gives 0.
		if (index >= m_images.Length)
			index = 0;

		if (m_displaying != -1)
			m_images[m_displaying].enabled = false;

		m_displaying = index;

		Image image = m_images[index];
		StartCoroutine(PlayAnimationCoroutine(image));

		return index;
	}

	private IEnumerator PlayAnimationCoroutine(Animation anim)
	{
		anim.Play();
		while (anim.isPlaying)
			yield return 0;

		m_displaying = -1;
	}

	private IEnumerator PlayAnimationCoroutine(Image image)
	{
		image.enabled = true;
		yield return new WaitForSeconds(m_visibleSeconds);
		image.enabled = false;

		m_displaying = -1;
	}
}

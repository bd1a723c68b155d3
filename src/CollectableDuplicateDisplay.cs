using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A collectable's duplicates against those its next level asks, and how many were just
/// received.
/// </summary>
public class CollectableDuplicateDisplay : MonoBehaviour
{
	[SerializeField] private Text m_countText;
	[SerializeField] private Image m_bar;
	[SerializeField] private Text m_receivedText;

	public void Initialise(ICollectable collectable, int received)
	{
		int count = collectable.Duplicates;
		int required = collectable.DuplicatesRequiredForNextLevel();
		m_countText.text = string.Format("{0}/{1}", count, required);
		m_bar.fillAmount = required > 0 ? (float)count / required : 1.0f;
		m_receivedText.text = "+" + received;
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A collectable shown as a reward: its rarity frame and its level.
/// </summary>
public class CollectablePopulator : MonoBehaviour
{
	[SerializeField] private CollectableFramePopulator m_frame;
	[SerializeField] private Text m_levelText;

	public void SetVisible(bool val)
	{
		gameObject.SetActive(val);
	}

	public void Populate(ICollectable collectable)
	{
		m_frame.Populate(collectable);
		m_levelText.text = collectable.Level.ToString();
	}
}

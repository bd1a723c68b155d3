using UnityEngine;

/// <summary>
/// The rarity frame around a collectable's card: one frame per rarity (Common, Rare, Epic), the
/// collectable's shown.
/// </summary>
public class CollectableFramePopulator : MonoBehaviour
{
	[SerializeField] private GameObject[] m_rarityFrames = new GameObject[0];

	public void Populate(ICollectable collectable)
	{
		for (int i = 0; i < m_rarityFrames.Length; i++)
		{
			m_rarityFrames[i].SetActive(i == (int)collectable.Rarity);
		}
	}
}

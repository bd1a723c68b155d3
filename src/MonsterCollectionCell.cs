using System;
using UnityEngine;

/// <summary>
/// One monster's card in the collection: its frame, rarity and status; selecting it hands the
/// defender to whoever listens.
/// </summary>
public class MonsterCollectionCell : MonoBehaviour
{
	[SerializeField] private MonsterFrameDisplay m_frameDisplay;
	[SerializeField] private CollectableFramePopulator m_rarityFrame;
	[SerializeField] private MonsterStatus m_statusDisplay;

	public Action<ICollectable> OnCardSelected;

	private Defender m_defender;

	public Defender Defender { get { return m_defender; } }

	public void Initialise(Defender defender)
	{
		m_defender = defender;
		m_frameDisplay.SetDefender(defender, -1);
		m_rarityFrame.Populate(defender);
		m_statusDisplay.SetDefender(defender);
	}

	public void Select()
	{
		if (OnCardSelected != null)
		{
			OnCardSelected(m_defender);
		}
	}
}

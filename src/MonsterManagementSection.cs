using UnityEngine;

/// <summary>
/// The monster management section: a cell per monster owned; the info panel opens on the one
/// chosen.
/// </summary>
public class MonsterManagementSection : Popup
{
	[SerializeField] private MonsterCollectionCell m_cellTemplate;
	[SerializeField] private Transform m_cellParent;
	[SerializeField] private MonsterCollectionInfoPanel m_infoPanel;

	protected override void Awake()
	{
		base.Awake();
		foreach (Defender defender in ManagerCollection.Get<CharacterManager>().Defenders)
		{
			if (defender.IsOwned)
			{
				MonsterCollectionCell cell = Instantiate(m_cellTemplate, m_cellParent);
				cell.Initialise(defender);
				cell.OnCardSelected += ShowInfo;
			}
		}
	}

	private void ShowInfo(ICollectable collectable)
	{
		m_infoPanel.gameObject.SetActive(true);
		m_infoPanel.Initialise((Defender)collectable);
	}
}

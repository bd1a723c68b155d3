using System.Collections;
using UnityEngine;

/// <summary>
/// The popup that picks the defender of one room: the empty slot, then an item per defender owned;
/// a defender clicked takes the room in the current defence setup, the empty slot clears it;
/// either closes the popup.
/// </summary>
public class DefenderSelection : Popup
{
	[SerializeField] private DefenderSelectItem m_itemTemplate;
	[SerializeField] private Transform m_itemParent;

	private int m_environmentIndex;
	private int m_roomIndex;

	/// <summary>
	/// Opens the popup for the room.
	/// </summary>
	public static IEnumerator Show(int environmentIndex, int roomIndex)
	{
		SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
		yield return sceneManager.LoadPopupAysnc(PopupType.DefenderSelect);
		sceneManager.GetCurrentPopup<DefenderSelection>().Initialise(environmentIndex, roomIndex);
	}

	public void Initialise(int environmentIndex, int roomIndex)
	{
		m_environmentIndex = environmentIndex;
		m_roomIndex = roomIndex;
		Instantiate(m_itemTemplate, m_itemParent).Initialize(this, null);
		foreach (Defender defender in ManagerCollection.Get<CharacterManager>().Defenders)
		{
			if (defender.IsOwned)
			{
				Instantiate(m_itemTemplate, m_itemParent).Initialize(this, defender);
			}
		}
	}

	public void DefenderClicked(Defender defender)
	{
		ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignDefender(defender, m_environmentIndex, m_roomIndex);
		Close();
	}

	public void UnassignDefender()
	{
		DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		Defender defender = setup.GetAssignedDefender(m_environmentIndex, m_roomIndex);
		if (defender != null)
		{
			setup.UnassignDefender(defender);
		}
		Close();
	}
}

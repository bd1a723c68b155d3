/// <summary>
/// The popup that picks the defender of one room: a defender clicked takes the room in the current
/// defence setup, the empty slot clears it; either closes the popup.
/// </summary>
public class DefenderSelection : Popup
{
	private int m_environmentIndex;
	private int m_roomIndex;

	public void Initialise(int environmentIndex, int roomIndex)
	{
		m_environmentIndex = environmentIndex;
		m_roomIndex = roomIndex;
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

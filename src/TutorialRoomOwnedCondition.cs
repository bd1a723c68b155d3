using Clicker.Core;

/// <summary>
/// Met when the room at the given location and index is bought.
/// </summary>
public class TutorialRoomOwnedCondition : TutorialCondition
{
	private readonly int m_locationIndex;
	private readonly int m_roomIndex;

	public TutorialRoomOwnedCondition(int locationIndex, int roomIndex)
	{
		m_locationIndex = locationIndex;
		m_roomIndex = roomIndex;
	}

	public override bool IsConditionMet()
	{
		return ManagerCollection.Get<CurrencyGeneratorManager>().IsGeneratorOwned(m_locationIndex, m_roomIndex);
	}
}

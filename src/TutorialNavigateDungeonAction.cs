/// <summary>
/// Shows a location and scrolls to one of its rooms; done at once.
/// </summary>
public class TutorialNavigateDungeonAction : TutorialAction
{
	private readonly int m_environmentIndex;
	private readonly int m_roomIndex;

	public TutorialNavigateDungeonAction(int environmentIndex, int roomIndex)
	{
		m_environmentIndex = environmentIndex;
		m_roomIndex = roomIndex;
	}

	public override void Perform()
	{
		EnvironmentManager environment = SingletonInstance<EnvironmentManager>.Instance;
		environment.ChangeEnvironment(m_environmentIndex);
		environment.JumpToRoom(m_roomIndex);
		Complete();
	}
}

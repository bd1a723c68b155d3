/// <summary>
/// Met when at least the given number of rooms or room levels were bought since the count was
/// last reset.
/// </summary>
public class TutorialUpgradesCondition : TutorialCondition
{
	private readonly int m_count;

	public TutorialUpgradesCondition(int count)
	{
		m_count = count;
	}

	public override bool IsConditionMet()
	{
		return ManagerCollection.Get<TutorialManager>().Stats.UpgradesSinceLastStep >= m_count;
	}
}

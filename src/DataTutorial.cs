/// <summary>
/// Tutorial whose id, auto-save flag, conditions and actions all come from one TutorialData record.
/// The Add methods called by Tutorial.Initialise turn each data entry into a condition or action
/// through the factories, keeping list order.
/// </summary>
public class DataTutorial : Tutorial
{
	private TutorialData m_data;

	public DataTutorial(TutorialData data)
	{
		m_data = data;
	}

	public override string TutorialId
	{
		get {
			return m_data.TutorialID;
		}
	}

	public override bool AutoSave
	{
		get {
			return m_data.SaveWhenCompleted;
		}
	}

	protected override void AddSkipConditions()
	{
		for (int i = 0; i < m_data.SkipConditions.Count; ++i)
		{
			AddSkipCondition(TutorialConditionFactory.CreateCondition(m_data.SkipConditions[i]));
		}
	}

	protected override void AddConditions()
	{
		for (int i = 0; i < m_data.Conditions.Count; ++i)
		{
			AddCondition(TutorialConditionFactory.CreateCondition(m_data.Conditions[i]));
		}
	}

	protected override void AddActions()
	{
		for (int i = 0; i < m_data.Actions.Count; ++i)
		{
			AddAction(TutorialActionFactory.CreateCondition(m_data.Actions[i]));
		}
	}
}

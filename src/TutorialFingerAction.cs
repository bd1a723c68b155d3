/// <summary>
/// Points the finger at a target; done at once, the finger stays until the tutorial ends.
/// </summary>
public class TutorialFingerAction : TutorialAction
{
	private readonly FingerDirection m_direction;
	private readonly string m_targetId;

	public TutorialFingerAction(FingerDirection direction, string targetId)
	{
		m_direction = direction;
		m_targetId = targetId;
	}

	public override void Perform()
	{
		ManagerCollection.Get<TutorialManager>().ViewController.Finger(m_direction, m_targetId);
		Complete();
	}
}

/// <summary>
/// Limits touches to a target; done at once, the limit stays until the tutorial ends.
/// </summary>
public class TutorialOverrideInteractionAction : TutorialAction
{
	private readonly string m_targetId;

	public TutorialOverrideInteractionAction(string targetId)
	{
		m_targetId = targetId;
	}

	public override void Perform()
	{
		ManagerCollection.Get<TutorialManager>().ViewController.OverrideInteraction(m_targetId);
		Complete();
	}
}

/// <summary>
/// Dims the screen around one or two targets; done at once, the dimming stays until the tutorial
/// ends.
/// </summary>
public class TutorialDarkenateAction : TutorialAction
{
	private readonly string m_targetId;
	private readonly string m_targetId2;

	public TutorialDarkenateAction(string targetId, string targetId2)
	{
		m_targetId = targetId;
		m_targetId2 = targetId2;
	}

	public override void Perform()
	{
		ManagerCollection.Get<TutorialManager>().ViewController.Darkenate(m_targetId, m_targetId2);
		Complete();
	}
}

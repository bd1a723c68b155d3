/// <summary>
/// Queues speech lines and shows the tutorial popup; done when the player has tapped every line
/// away.
/// </summary>
public class TutorialMessageAction : TutorialAction
{
	private readonly TutorialSpeechData[] m_lines;
	private int m_linesLeft;

	public TutorialMessageAction(TutorialSpeechData[] lines)
	{
		m_lines = lines;
	}

	public override void Perform()
	{
		TutorialManager manager = ManagerCollection.Get<TutorialManager>();
		for (int i = 0; i < m_lines.Length; ++i)
		{
			manager.SpeechQueue.QueueText(m_lines[i]);
		}
		m_linesLeft = m_lines.Length;
		TutorialEvents.OnTutorialDismissed += OnDismissed;
		manager.ViewController.ShowPopup();
	}

	private void OnDismissed()
	{
		m_linesLeft--;
		if (m_linesLeft <= 0)
		{
			TutorialEvents.OnTutorialDismissed -= OnDismissed;
			Complete();
		}
	}

	public override void TidyUp()
	{
		TutorialEvents.OnTutorialDismissed -= OnDismissed;
	}
}

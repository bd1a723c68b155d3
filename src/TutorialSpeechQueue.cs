/*
 * First-in, first-out store of speech lines; PopText returns null when empty, which the popup
 * treats as the end of the conversation.
 */
using System.Collections.Generic;

public class TutorialSpeechQueue
{
	private Queue<TutorialSpeechData> m_pendingSpeech = new Queue<TutorialSpeechData>();

	public void QueueText(TutorialSpeechData data)
	{
		m_pendingSpeech.Enqueue(data);
	}

	public TutorialSpeechData PopText()
	{
		if (m_pendingSpeech.Count > 0)
		{
			return m_pendingSpeech.Dequeue();
		}

		return null;
	}
}

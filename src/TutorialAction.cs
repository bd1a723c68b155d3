using System;

/// <summary>
/// One step of a tutorial. Perform starts it; it raises OnComplete when done, at once or later.
/// TidyUp stops a step that is still waiting.
/// </summary>
public abstract class TutorialAction
{
	public event Action OnComplete;

	public abstract void Perform();

	public virtual void TidyUp()
	{
	}

	protected void Complete()
	{
		if (OnComplete != null)
		{
			OnComplete();
		}
	}
}

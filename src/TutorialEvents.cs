using System;

/// <summary>
/// Events of the tutorial views that tutorial steps wait on.
/// </summary>
public static class TutorialEvents
{
	/// <summary>
	/// Raised each time the player taps a speech line away.
	/// </summary>
	public static event Action OnTutorialDismissed;

	public static void FireOnTutorialDismissed()
	{
		if (OnTutorialDismissed != null)
		{
			OnTutorialDismissed();
		}
	}
}

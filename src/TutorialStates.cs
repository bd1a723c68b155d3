/// <summary>
/// Where a tutorial is: waiting to start, running its actions, finished and saved, or finished for
/// this session only (a tutorial that does not save when completed).
/// </summary>
public enum TutorialStates
{
	Idle,
	Running,
	Completed,
	FinishedForNow
}

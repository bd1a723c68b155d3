/// <summary>
/// The kinds of condition a tutorial's data can name, by number.
/// </summary>
public enum TutorialConditionTypes
{
	CurrentPopup,
	RoomOwned,
	TutorialCompleted,
	UpgradesSinceLastStep
}

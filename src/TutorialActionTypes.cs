/// <summary>
/// The kinds of step a tutorial's data can name, by number.
/// </summary>
public enum TutorialActionTypes
{
	ShowMessage,
	Darkenate,
	OverrideInteraction,
	FingerElement,
	WaitForCondition,
	NavigateDungeonTo,
	LockGameArea,
	UnlockGameArea,
	CTAGameArea,
	OpenPopup,
	ClosePopup,
	WaitForPopup,
	WaitForPopupClosed,
	ForceNextRaid
}

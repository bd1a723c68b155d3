/// <summary>
/// A check a tutorial makes before it starts or skips, or that a step waits for.
/// </summary>
public abstract class TutorialCondition
{
	public abstract bool IsConditionMet();
}

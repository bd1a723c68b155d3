using System;

/// <summary>
/// Makes the condition a data entry names, its parameters read as numbers where the condition
/// takes numbers.
/// </summary>
public static class TutorialConditionFactory
{
	/// <summary>
	/// Throws for a condition type that has no condition here yet.
	/// </summary>
	public static TutorialCondition CreateCondition(TutorialConditionData data)
	{
		string[] p = data.Parameters;
		switch (data.ConditionType)
		{
			case TutorialConditionTypes.RoomOwned:
				return new TutorialRoomOwnedCondition(int.Parse(p[0]), int.Parse(p[1]));
			case TutorialConditionTypes.UpgradesSinceLastStep:
				return new TutorialUpgradesCondition(int.Parse(p[0]));
			default:
				// A condition is built once a tutorial of the data uses it; none uses CurrentPopup or
				// TutorialCompleted.
				throw new NotSupportedException("No tutorial condition for " + data.ConditionType);
		}
	}
}

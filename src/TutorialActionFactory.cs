using System;

/// <summary>
/// Makes the step a data entry names, its parameters read as numbers where the step takes numbers.
/// </summary>
public static class TutorialActionFactory
{
	/// <summary>
	/// ShowMessage takes the character, the face, then one localisation key per line;
	/// WaitForCondition takes a condition type, then that condition's parameters. Throws for a step
	/// type that has no step here yet.
	/// </summary>
	public static TutorialAction CreateCondition(TutorialActionData data)
	{
		string[] p = data.Parameters;
		switch (data.ActionType)
		{
			case TutorialActionTypes.ShowMessage:
			{
				TutorialSpeechData[] lines = new TutorialSpeechData[p.Length - 2];
				for (int i = 0; i < lines.Length; ++i)
				{
					lines[i] = new TutorialSpeechData(p[i + 2], p[0], p[1]);
				}
				return new TutorialMessageAction(lines);
			}
			case TutorialActionTypes.Darkenate:
				return new TutorialDarkenateAction(p[0], p.Length > 1 ? p[1] : null);
			case TutorialActionTypes.OverrideInteraction:
				return new TutorialOverrideInteractionAction(p[0]);
			case TutorialActionTypes.FingerElement:
				return new TutorialFingerAction((FingerDirection)int.Parse(p[0]), p[1]);
			case TutorialActionTypes.WaitForCondition:
			{
				TutorialConditionData condition = new TutorialConditionData();
				condition.ConditionType = (TutorialConditionTypes)int.Parse(p[0]);
				condition.Parameters = new string[p.Length - 1];
				Array.Copy(p, 1, condition.Parameters, 0, p.Length - 1);
				return new TutorialWaitForConditionAction(TutorialConditionFactory.CreateCondition(condition));
			}
			case TutorialActionTypes.NavigateDungeonTo:
				return new TutorialNavigateDungeonAction(int.Parse(p[0]), int.Parse(p[1]));
			default:
				// A step is built once a tutorial of the data uses it; none uses the popup, game
				// area or ForceNextRaid steps.
				throw new NotSupportedException("No tutorial action for " + data.ActionType);
		}
	}
}

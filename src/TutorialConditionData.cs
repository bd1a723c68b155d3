using System;

/// <summary>
/// One condition of a tutorial as the data gives it: its type and its parameters as text.
/// </summary>
[Serializable]
public class TutorialConditionData
{
	public TutorialConditionTypes ConditionType;
	public string[] Parameters = new string[0];
}

using System;

/// <summary>
/// One step of a tutorial as the data gives it: its type and its parameters as text.
/// </summary>
[Serializable]
public class TutorialActionData
{
	public TutorialActionTypes ActionType;
	public string[] Parameters = new string[0];
}

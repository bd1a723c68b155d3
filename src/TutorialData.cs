using System;
using System.Collections.Generic;

/// <summary>
/// One tutorial as the data gives it: the conditions that skip it, the conditions that start it
/// and the actions it runs, in order.
/// </summary>
[Serializable]
public class TutorialData
{
	public string TutorialID;
	public bool SaveWhenCompleted = true;
	public List<TutorialConditionData> SkipConditions = new List<TutorialConditionData>();
	public List<TutorialConditionData> Conditions = new List<TutorialConditionData>();
	public List<TutorialActionData> Actions = new List<TutorialActionData>();
}

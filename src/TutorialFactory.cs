/*
 * Builds one DataTutorial for each TutorialData entry, in input order. CreateAll does not call
 * Initialise on the tutorials it returns.
 */
using System.Collections.Generic;

public static class TutorialFactory
{
	public static List<Tutorial> CreateAll(List<TutorialData> data)
	{
		List<Tutorial> tutorials = new List<Tutorial>();

		for (int i = 0; i < data.Count; ++i)
		{
			tutorials.Add(CreateTutorialFromData(data[i]));
		}

		return tutorials;
	}

	private static Tutorial CreateTutorialFromData(TutorialData tutorialData)
	{
		return new DataTutorial(tutorialData);
	}
}

using System.Collections.Generic;
using Clicker.Core;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// Runs the tutorials of the tutorial table: while none is running, each frame it skips the ones
/// whose skip conditions hold and starts the first whose start conditions hold. A completed
/// tutorial is saved under its profile key and does not run again.
/// </summary>
public class TutorialManager : MonoBehaviour, IDataLoadable, IProfileDelegate, IInitialised, IUpdatable
{
	private readonly TutorialViewController m_viewController = new TutorialViewController();
	private readonly TutorialSpeechQueue m_speechQueue = new TutorialSpeechQueue();
	private readonly TutorialStats m_stats = new TutorialStats();

	private TutorialDatabase m_tutorialData;
	private List<Tutorial> m_tutorials = new List<Tutorial>();
	private Tutorial m_activeTutorial;

	public TutorialViewController ViewController { get { return m_viewController; } }
	public TutorialSpeechQueue SpeechQueue { get { return m_speechQueue; } }
	public TutorialDatabase TutorialData { get { return m_tutorialData; } }
	public TutorialStats Stats { get { return m_stats; } }

	/// <summary>
	/// Null while no tutorial runs.
	/// </summary>
	public string ActiveTutorialID
	{
		get { return m_activeTutorial != null ? m_activeTutorial.TutorialId : null; }
	}

	public void LoadData(IDataLoader loader)
	{
		loader.Load(TutorialDatabase.ResourcesDataFile, ref m_tutorialData);
		m_tutorials = TutorialFactory.CreateAll(m_tutorialData.AllTutorials);
		for (int i = 0; i < m_tutorials.Count; ++i)
		{
			m_tutorials[i].Initialise();
		}
	}

	public void Initialise()
	{
		m_stats.Initialise();
	}

	/// <summary>
	/// The running step lets go of the tutorial events, which outlive this object.
	/// </summary>
	private void OnDestroy()
	{
		if (m_activeTutorial != null)
		{
			m_activeTutorial.TidyUp();
		}
	}

	public bool IsTutorialActive()
	{
		return m_activeTutorial != null;
	}

	public bool IsTutorialFinished(string tutorialId)
	{
		Tutorial tutorial = DEBUGGetTutorial(tutorialId);
		return tutorial != null && tutorial.CurrentState == TutorialStates.Completed;
	}

	public void UpdateTime(double deltaTime)
	{
		if (m_activeTutorial != null)
		{
			return;
		}

		for (int i = 0; i < m_tutorials.Count; ++i)
		{
			Tutorial tutorial = m_tutorials[i];
			if (tutorial.CheckSkipConditions())
			{
				DKCLog.Log("Tutorial skipped: " + tutorial.TutorialId);
				tutorial.MarkComplete();
				SingletonInstance<Profile>.Instance.QueueSave(this);
			}
			else if (tutorial.CheckStartConditions())
			{
				StartTutorial(tutorial);
				return;
			}
		}
	}

	public void AddTime(double deltaTime)
	{
	}

	private void StartTutorial(Tutorial tutorial)
	{
		DKCLog.Log("Tutorial started: " + tutorial.TutorialId);
		m_activeTutorial = tutorial;
		tutorial.OnComplete += OnActiveTutorialComplete;
		tutorial.StartTutorial();
	}

	private void OnActiveTutorialComplete()
	{
		Tutorial tutorial = m_activeTutorial;
		EndActiveTutorial();
		DKCLog.Log("Tutorial " + tutorial.CurrentState + ": " + tutorial.TutorialId);
	}

	/// <summary>
	/// Lets the running tutorial go, clears its views and saves it when it is completed.
	/// </summary>
	private void EndActiveTutorial()
	{
		m_activeTutorial.OnComplete -= OnActiveTutorialComplete;
		m_activeTutorial = null;
		// Unread speech goes with the popup, so the back key reaches the game again.
		while (m_speechQueue.PopText() != null) { }
		m_viewController.HidePopup();
		m_viewController.HideDarkenator();
		m_viewController.HideFinger();
		m_viewController.ResetOverrides();
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	/// <summary>
	/// Stops the running tutorial and marks it completed.
	/// </summary>
	public void Skip()
	{
		if (m_activeTutorial != null)
		{
			MarkAndSaveCompleted(m_activeTutorial.TutorialId);
		}
	}

	public void MarkAndSaveCompleted(string tutorialId)
	{
		Tutorial tutorial = DEBUGGetTutorial(tutorialId);
		if (tutorial == null)
		{
			return;
		}
		if (tutorial == m_activeTutorial)
		{
			tutorial.TidyUp();
			EndActiveTutorial();
		}
		tutorial.MarkComplete();
		DKCLog.Log("Tutorial marked completed: " + tutorialId);
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	public void DebugResetAll()
	{
		for (int i = 0; i < m_tutorials.Count; ++i)
		{
			DebugResetTutorial(m_tutorials[i].TutorialId);
		}
	}

	/// <summary>
	/// Stops the tutorial if it runs and puts it back to Idle, so it starts again when its
	/// conditions hold.
	/// </summary>
	public void DebugResetTutorial(string tutorialId)
	{
		Tutorial tutorial = DEBUGGetTutorial(tutorialId);
		if (tutorial == null)
		{
			return;
		}
		if (tutorial == m_activeTutorial)
		{
			tutorial.TidyUp();
			EndActiveTutorial();
		}
		tutorial.Reset();
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	public Tutorial DEBUGGetTutorial(string tutorialId)
	{
		for (int i = 0; i < m_tutorials.Count; ++i)
		{
			if (m_tutorials[i].TutorialId == tutorialId)
			{
				return m_tutorials[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A completed tutorial keeps the time it first finished under its key; any other has none.
	/// </summary>
	public void SaveProfile()
	{
		for (int i = 0; i < m_tutorials.Count; ++i)
		{
			Tutorial tutorial = m_tutorials[i];
			if (tutorial.CurrentState != TutorialStates.Completed)
			{
				KeyValueStorage.Remove(tutorial.ProfileKey);
			}
			else if (!KeyValueStorage.Contains(tutorial.ProfileKey))
			{
				KeyValueStorage.SetValue(tutorial.ProfileKey, tutorial.FinishedTimestamp);
			}
		}
	}

	public void LoadProfile()
	{
		for (int i = 0; i < m_tutorials.Count; ++i)
		{
			Tutorial tutorial = m_tutorials[i];
			tutorial.Reset();
			if (KeyValueStorage.Contains(tutorial.ProfileKey))
			{
				tutorial.MarkComplete();
			}
		}
	}

	public void PostLoadProfile()
	{
	}
}

/*
 * Tutorial state machine: Initialise fills the skip-condition, condition and action lists and sets
 * the profile key, and it must run before any checks. StartTutorial runs the actions one at a
 * time, and each action's OnComplete starts the next one. After the last action, CompleteTutorial
 * sets Completed or FinishedForNow and raises OnComplete.
 */
using System;
using System.Collections.Generic;

public abstract class Tutorial
{
	public event Action OnComplete;

	private List<TutorialCondition> m_skipConditions = new List<TutorialCondition>();
	private List<TutorialCondition> m_conditions = new List<TutorialCondition>();
	private List<TutorialAction> m_actions = new List<TutorialAction>();

	private string m_profileKey = string.Empty;
	/// <summary>
	/// Starts at -1 so that the first StartNextAction increments it to index 0.
	/// </summary>
	private int m_actionIndex = -1;
	private TutorialStates m_currentState = TutorialStates.Idle;
	private TutorialAction m_currentAction;
	private bool m_isBackButtonAllowed;
	private double m_finishedTimestamp;

	public abstract string TutorialId { get; }
	public abstract bool AutoSave { get; }
	
	public string ProfileKey
	{
		get { return m_profileKey; }
	}

	public TutorialStates CurrentState
	{
		get { return m_currentState; }
	}
	
	public double FinishedTimestamp
	{
		get{ return m_finishedTimestamp; }
	}

	public bool IsBackButtonAllowed
	{
		get { return m_isBackButtonAllowed; }
	}

	public void Initialise()
	{
		AddSkipConditions();
		AddConditions();
		AddActions();
		// For example, a TutorialId of "intro" gives the profile key "NUF.intro".
		m_profileKey = "NUF."+TutorialId;
	}

	protected abstract void AddSkipConditions();
	protected abstract void AddConditions();
	protected abstract void AddActions();

	protected void AddSkipCondition(TutorialCondition condition)
	{
		m_skipConditions.Add(condition);
	}

	protected void AddCondition(TutorialCondition condition)
	{
		m_conditions.Add(condition);
	}

	protected void AddAction(TutorialAction action)
	{
		m_actions.Add(action);
	}

	public bool CheckStartConditions()
	{
		// An empty condition list counts as met, so such a tutorial can start whenever it is Idle.
		if (m_currentState == TutorialStates.Idle && AllConditionsMet(m_conditions))
		{
			return true;
		}

		return false;
	}

	public bool CheckSkipConditions()
	{
		// The Count check is needed because AllConditionsMet returns true for an empty list;
		// without it, every tutorial with no skip conditions would be skipped.
		if (m_currentState == TutorialStates.Idle && m_skipConditions.Count > 0 && AllConditionsMet(m_skipConditions))
		{
			return true;
		}

		return false;
	}

	public void MarkComplete()
	{
		// The first finish time is kept, and marking an already finished tutorial again does not
		// overwrite it.
		if (m_currentState != TutorialStates.Completed && m_currentState != TutorialStates.FinishedForNow )
		{
			m_finishedTimestamp = DKCTime.UtcNowTimestamp;
		}
			
		m_currentState = TutorialStates.Completed;
	}
	
	public void MarkCompleteAndTidyUp()
	{
		MarkComplete();

		if (m_currentAction != null)
		{
			m_currentAction.TidyUp();
		}
	}
	
	public void TidyUp()
	{
		if(m_currentAction != null)
		{
			m_currentAction.OnComplete -= OnStepCompleted;
			m_currentAction.TidyUp();
		}
	}

	public void Reset()
	{
		m_currentState = TutorialStates.Idle; 
	}

	public void StartTutorial()
	{
		m_currentState = TutorialStates.Running;

		m_actionIndex = -1;
		StartNextAction();
	}

	private void StartNextAction()
	{
		m_actionIndex++;
		if (m_actionIndex < m_actions.Count)
		{
			m_currentAction = m_actions[m_actionIndex];
			// The handler is subscribed before Perform, so an action that completes inside Perform
			// still advances the sequence, recursing into StartNextAction.
			m_currentAction.OnComplete += OnStepCompleted;
			m_currentAction.Perform();
		}
		else
		{
			// With zero actions, StartTutorial completes at once.
			m_currentAction = null;
			CompleteTutorial();
		}
	}

	private void OnStepCompleted()
	{
		m_currentAction.OnComplete -= OnStepCompleted;
		StartNextAction();
	}

	private void CompleteTutorial()
	{
		// If the state was already set to Completed while the tutorial ran, the state and
		// timestamp are kept, but OnComplete is still raised.
		if (m_currentState != TutorialStates.Completed)
		{
			if (AutoSave)
			{
				m_currentState = TutorialStates.Completed;
			}
			else
			{
				// FinishedForNow is not Idle, so the start and skip checks stay false until Reset
				// is called.
				m_currentState = TutorialStates.FinishedForNow;
			}

			m_finishedTimestamp = DKCTime.UtcNowTimestamp;
		}
		
		if (OnComplete != null)
		{
			OnComplete();
		}
		else
		{
			DKCLog.Warning("Tutorial Ended while nothing was listening: " + TutorialId);
		}
	}

	private bool AllConditionsMet(List<TutorialCondition> conditions)
	{
		for (int i = 0; i < conditions.Count; ++i)
		{
			if (!conditions[i].IsConditionMet())
			{
				return false;
			}
		}
		return true;
	}

	public override string ToString()
	{
		return TutorialId;
	}

	/// <summary>
	/// Returns the live action list, not a copy.
	/// </summary>
	public List<TutorialAction> DEBUG_Actions()
	{
		return m_actions;
	}
}

using System;

/// <summary>
/// A mission's progress: a total that grows as the game counts what the mission asks for. Each
/// stage is reached when the total gets to that stage's value; the mission is completed when the
/// last one is. Stage rewards are collected one at a time, up to the stages reached.
/// </summary>
public class Mission
{
	/// <summary>
	/// Raised with the mission whenever its total or its collected rewards change.
	/// </summary>
	public event Action<Mission> OnChanged;

	private readonly MissionDefinition m_definition;
	private double m_progress;
	private int m_collectedRewards;

	public Mission(MissionDefinition definition)
	{
		m_definition = definition;
	}

	public MissionDefinition Definition { get { return m_definition; } }

	public int TotalStages { get { return m_definition.Values.Count; } }

	/// <summary>
	/// The number of stages reached, which is also the index of the stage being worked on.
	/// </summary>
	public int CurrentStageIndex
	{
		get
		{
			int stage = 0;
			while (stage < TotalStages && m_progress >= m_definition.Values[stage])
			{
				stage++;
			}
			return stage;
		}
	}

	public bool IsCompleted { get { return CurrentStageIndex >= TotalStages; } }

	public double CurrentStageProgress()
	{
		return m_progress;
	}

	/// <summary>
	/// The total the stage being worked on needs; the last stage's once completed.
	/// </summary>
	public double NextThreshold()
	{
		return m_definition.Values[Math.Min(CurrentStageIndex, TotalStages - 1)];
	}

	public int CollectedRewardCount()
	{
		return m_collectedRewards;
	}

	/// <summary>
	/// Sets the total, which never goes down this way; a completed mission keeps its total.
	/// </summary>
	public void UpgradeTo(double progress)
	{
		if (!IsCompleted && progress > m_progress)
		{
			Set(progress, m_collectedRewards);
		}
	}

	/// <summary>
	/// Puts back the saved state, or a new mission's.
	/// </summary>
	public void Restore(double progress, int collectedRewards)
	{
		m_progress = progress;
		m_collectedRewards = collectedRewards;
	}

	private void Set(double progress, int collectedRewards)
	{
		int stage = CurrentStageIndex;
		m_progress = Math.Max(0.0, progress);
		m_collectedRewards = Math.Max(0, Math.Min(collectedRewards, CurrentStageIndex));
		if (CurrentStageIndex != stage)
		{
			DKCLog.Log("Mission {0} stage {1} of {2}", m_definition.ID, CurrentStageIndex, TotalStages);
		}
		if (OnChanged != null)
		{
			OnChanged(this);
		}
	}

	/// <summary>
	/// The total of the last stage reached, 0 before the first.
	/// </summary>
	private double StageStart(int stage)
	{
		return stage > 0 ? m_definition.Values[stage - 1] : 0.0;
	}

	/// <summary>
	/// One short of the stage being worked on.
	/// </summary>
	public void DBG_SetAlmostCompleteStage()
	{
		Set(Math.Max(StageStart(CurrentStageIndex), NextThreshold() - 1), m_collectedRewards);
	}

	/// <summary>
	/// One short of the last stage.
	/// </summary>
	public void DBG_SetAlmostComplete()
	{
		Set(Math.Max(StageStart(TotalStages - 1), m_definition.Values[TotalStages - 1] - 1), m_collectedRewards);
	}

	public void DBG_SetComplete()
	{
		Set(m_definition.Values[TotalStages - 1], m_collectedRewards);
	}

	/// <summary>
	/// Moves one stage up or down, to the start of that stage.
	/// </summary>
	public void DBG_AdjustCurrentIndex(bool increase)
	{
		int stage = Math.Max(0, Math.Min(TotalStages, CurrentStageIndex + (increase ? 1 : -1)));
		Set(StageStart(stage), m_collectedRewards);
	}

	public void DBG_AdjustProgress(bool increase)
	{
		Set(m_progress + (increase ? 1 : -1), m_collectedRewards);
	}

	public void DBG_AdjustRewardIndex(bool increase)
	{
		Set(m_progress, m_collectedRewards + (increase ? 1 : -1));
	}
}

/*
 * Debug tab for inspecting and editing missions. Awake fills a dropdown with mission IDs in the
 * order of MissionManager.Missions, so a dropdown index is also an index into that list. Bulk
 * buttons reset, nearly complete or complete every mission. Step buttons adjust the selected
 * mission's stars, progress, reward index and upgrade amount. Each action ends with Populate to
 * refresh the labels, and the selection and upgrade amount persist through KeyValueStorage.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;

using UnityEngine;
using UnityEngine.UI;

public class DebugMissionScreen : DebugMenuTab
{
	[SerializeField]
	private UberButton m_toggleAchievementsButton;

	[SerializeField]
	private Dropdown m_editMissionDropdown;
	[SerializeField]
	private Text m_editMissionStars;
	[SerializeField]
	private Text m_editMissionProgress;
	[SerializeField]
	private Text m_editMissionLastReward;
	[SerializeField]
	private InputField m_editMissionUpgradeInput;

	private MissionManager m_missionManager;
	private AchievementManager m_achievementManager;

	public override void Awake()
	{
		// base.Awake runs LoadProfile, which sets the dropdown value before the mission options
		// below are added.
		base.Awake();

		m_missionManager = ManagerCollection.Get<MissionManager>();
		m_achievementManager = ManagerCollection.Get<AchievementManager>();

		List<string> missionIDs = new List<string>();
		for (int i = 0; i < m_missionManager.Missions.Count; i++) {
			missionIDs.Add(m_missionManager.Missions[i].Definition.ID);
		}

		m_editMissionDropdown.AddOptions(missionIDs);

		RefreshAchievementsButton();

		Populate();
	}

	public void ResetAllMissions()
	{
		List<Mission> missions = m_missionManager.Missions;
		for (int i = 0; i < missions.Count; ++i) {
			m_missionManager.ResetMission(missions[i]);
		}
		Populate();
	}

	public void SetAllProgress99()
	{
		List<Mission> missions = m_missionManager.Missions;
		for (int i = 0; i < missions.Count; ++i) {
			Mission mission = missions[i];
			// Completed missions are skipped here, whereas SetAllStars99 applies its change to
			// every mission.
			if (!mission.IsCompleted) {
				mission.DBG_SetAlmostCompleteStage();
			}
		}

		Populate();
	}
	
	public void SetAllStars99()
	{
		List<Mission> missions = m_missionManager.Missions;
		for (int i = 0; i < missions.Count; ++i) {
			Mission mission = missions[i];
			mission.DBG_SetAlmostComplete();
		}

		Populate();
	}

	public void CompleteAllMissions()
	{
		List<Mission> missions = m_missionManager.Missions;
		for (int i = 0; i < missions.Count; ++i) {
			Mission mission = missions[i];
			mission.DBG_SetComplete();
		}
		Populate();
	}

	void RefreshAchievementsButton()
	{
		if (m_achievementManager.AchievementsEnabled) {
			m_toggleAchievementsButton.SetText("Achievements Enabled");
		} else {
			m_toggleAchievementsButton.SetText("Achievements Disabled");
		}
	}

	public void ToggleAchievements()
	{
		m_achievementManager.AchievementsEnabled = !m_achievementManager.AchievementsEnabled;
		m_achievementManager.SaveProfile();

		RefreshAchievementsButton();
	}

	public void Populate()
	{
		Mission mission = CurrentEditedMission();
		if (mission == null) {
			m_editMissionStars.text = "? / ?";
			m_editMissionProgress.text = "? / ?";
			m_editMissionLastReward.text = "? / ?";
			return;
		}

		// Each label reads "current / total", so stage 2 of 5 shows "2 / 5".
		m_editMissionStars.text = String.Format("{0} / {1}", mission.CurrentStageIndex, mission.TotalStages);
		m_editMissionProgress.text = String.Format("{0} / {1}", mission.CurrentStageProgress(), mission.NextThreshold());
		m_editMissionLastReward.text = String.Format("{0} / {1}", mission.CollectedRewardCount(), mission.TotalStages);
	}

	public void ChangeMission(bool increment)
	{
		int index = m_editMissionDropdown.value;
		int optionsCount = m_editMissionDropdown.options.Count;

		if (increment) {
			// Adding optionsCount keeps the left side non-negative, so the selection wraps: with 5
			// options, 4 steps up to 0 and 0 steps down to 4. With no options the modulo divides
			// by zero and throws.
			m_editMissionDropdown.value = (index + 1 + optionsCount) % optionsCount;
		} else {
			m_editMissionDropdown.value = (index - 1 + optionsCount) % optionsCount;
		}

		Populate();
	}

	public void SetMission(int index)
	{
		// The index argument is not read, because Populate takes the selection from the dropdown's
		// own value.
		Populate();
	}

	public void ChangeStars(bool increase)
	{
		Mission mission = CurrentEditedMission();
		mission.DBG_AdjustCurrentIndex(increase);

		Populate();
	}

	public void ChangeProgress(bool increase)
	{
		Mission mission = CurrentEditedMission();
		// A completed mission is left as it is, and the labels are not refreshed.
		if (mission.IsCompleted) {
			return;
		}
		mission.DBG_AdjustProgress(increase);

		Populate();
	}

	public void ChangeRewardIndex(bool increase)
	{
		Mission mission = CurrentEditedMission();
		if (mission.IsCompleted) {
			return;
		}
		mission.DBG_AdjustRewardIndex(increase);

		Populate();
	}

	public void ChangeUpgradeAmount(bool increase)
	{
		// Double.Parse throws on empty or non-numeric text. A value of "2.5" steps to "3.5" or to
		// "1.5".
		double incr = System.Double.Parse(m_editMissionUpgradeInput.text);
		if (increase) {
			incr += 1.0;
		} else {
			incr -= 1.0;
		}

		m_editMissionUpgradeInput.text = incr.ToString();

		Populate();
	}

	public void UpgradeMission()
	{
		var val = System.Double.Parse(m_editMissionUpgradeInput.text);

		m_missionManager.UpgradeMission(CurrentEditedMission(), val);
		Populate();
	}

	private Mission CurrentEditedMission()
	{
		// Indexes Missions by the dropdown value, relying on the option order set up in Awake.
		return ManagerCollection.Get<MissionManager>().Missions[m_editMissionDropdown.value];
	}

	public override void SaveProfile()
	{
		KeyValueStorage.SetValue("DebugMission.SelectedMission", m_editMissionDropdown.value);
		KeyValueStorage.SetValue("DebugMission.UpgradeAmount", m_editMissionUpgradeInput.text);
	}

	public override void LoadProfile()
	{
		// Falls back to the dropdown's current value, and to 1 for the upgrade amount, when
		// nothing is stored.
		m_editMissionDropdown.value = (int)KeyValueStorage.GetValue("DebugMission.SelectedMission", m_editMissionDropdown.value);
		m_editMissionUpgradeInput.text = (string)KeyValueStorage.GetValue("DebugMission.UpgradeAmount", (Value)1);
	}
}

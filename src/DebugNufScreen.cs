/*
 * Debug tab for tutorials. Awake copies the manager's tutorial list. Each OnEnable or selection
 * change runs Populate, which rebuilds the dropdown with each ID coloured by whether the tutorial
 * is finished. It then shows the selected tutorial's ID, completion, skip conditions, conditions
 * and actions, with numeric parameters turned into enum or room names. Buttons skip the active
 * tutorial, reset one or all tutorials, or force-complete the selected one by running its actions.
 */
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

class DebugNufScreen : DebugMenuTab
{
	[SerializeField]
	private string m_currentNUFFinishedColor;
	[SerializeField]
	private string m_currentNUFNotFinishedColor;
	[SerializeField]
	private Text m_currentNUFStep;
	[SerializeField]
	private Dropdown m_tutorialDropDown;
	[SerializeField]
	private Text m_idText;
	[SerializeField]
	private Text m_compeltedText;
	[SerializeField]
	private Text m_conditionsText;
	[SerializeField]
	private Text m_skipConditionsText;
	[SerializeField]
	private Text m_actionsText;

	private TutorialManager m_manager;
	private List<TutorialData> m_tutorialData;

	public override void Awake()
	{
		// base.Awake runs LoadProfile before m_manager and m_tutorialData are set, so LoadProfile
		// must touch only the dropdown.
		base.Awake();

		m_manager = ManagerCollection.Get<TutorialManager>();
		// The list is a copy, so dropdown indexes keep matching list indexes while this tab holds
		// it.
		m_tutorialData = new List<TutorialData>(m_manager.TutorialData.AllTutorials);
	}

	void OnEnable()
	{
		Populate();
	}

	void Populate()
	{
		string activeTutorial = m_manager.IsTutorialActive() ? m_manager.ActiveTutorialID : "No Tutorial Active";
		m_currentNUFStep.SetText(activeTutorial);

		List<string> tutorialDropDownOptions = new List<string>();

		for (int i = 0; i < m_tutorialData.Count; ++i) {
			TutorialData tutortial = m_tutorialData[i];
			bool fullyCompletedTutorial = m_manager.IsTutorialFinished(tutortial.TutorialID);

			string fullCompletedColor = fullyCompletedTutorial ? m_currentNUFFinishedColor : m_currentNUFNotFinishedColor;
			string tutorialSectionText = tutortial.TutorialID;
			// With an inspector colour of green and an ID of Intro, this gives
			// "<color='green'>Intro</color>".
			string finalText = string.Format("<color='{0}'>{1}</color>", fullCompletedColor, tutorialSectionText);

			tutorialDropDownOptions.Add(finalText);
		}

		m_tutorialDropDown.ClearOptions();
		m_tutorialDropDown.AddOptions(tutorialDropDownOptions);

		// The argument is not read, because DropDownChanged looks up the tutorial from the
		// dropdown's current value.
		DropDownChanged(0);
	}

	public void DropDownChanged(int index)
	{
		TutorialData tutorial = CurrentTutorial();

		bool completed = m_manager.IsTutorialFinished(tutorial.TutorialID);
		PopulateTutorial(tutorial, completed);
	}

	private TutorialData CurrentTutorial()
	{
		int index = m_tutorialDropDown.value;
		// The dropdown index maps straight onto m_tutorialData, whose order matches the options
		// built in Populate.
		return m_tutorialData[index];
	}

	private void PopulateTutorial(TutorialData data, bool completed)
	{
		m_idText.text = data.TutorialID;

		m_compeltedText.text = completed ? "<color='green'>YES</color>" : "<color='red'>NO</color>";
		m_skipConditionsText.text = GetConditionText(data.SkipConditions);
		m_conditionsText.text = GetConditionText(data.Conditions);
		m_actionsText.text = GetActionsText(data.Actions);
	}

	private string GetActionsText(List<TutorialActionData> data)
	{
		string finalText = string.Empty;

		// An action with parameters adds a "Type:" line, a "Parameters:" line and one tab-indented
		// line per parameter. An action without parameters adds only the blank separator, which
		// goes between entries and not after the last one.
		for (int i = 0; i < data.Count; ++i) {
			TutorialActionData cond = data[i];

			string typeStr = string.Format("<color='grey'><b>Type:</b></color> {0}", cond.ActionType.ToString());

			// need additional params
			if (cond.Parameters.Length > 0) {
				string paramStr = "<color='grey'><b>Parameters:</b></color>";
				for (int j = 0; j < cond.Parameters.Length; ++j) {
					paramStr += "\n\t" + GetParameter(cond.Parameters[j], cond, j);
				}

				finalText += string.Format("{0}\n{1}\n", typeStr, paramStr);
			}

			// add some spacing
			if (i + 1 < data.Count) {
				finalText += "\n";
			}
		}

		return finalText;
	}

	private string GetParameter(string p, TutorialActionData action, int index)
	{
		// Parameters are numeric strings. For the matched cases, int.Parse throws on any other
		// text, and casting a number that has no matching enum member prints the number itself.
		// Cases that fall through return the text unchanged.
		switch (action.ActionType) {
			case TutorialActionTypes.OpenPopup:
			case TutorialActionTypes.ClosePopup:
			case TutorialActionTypes.WaitForPopup:
			case TutorialActionTypes.WaitForPopupClosed: {
				PopupType value = (PopupType)int.Parse(p);
				return value.ToString();
			}
			case TutorialActionTypes.LockGameArea:
			case TutorialActionTypes.UnlockGameArea:
			case TutorialActionTypes.CTAGameArea: {
				GameAreas value = (GameAreas)int.Parse(p);
				return value.ToString();
			}
			case TutorialActionTypes.NavigateDungeonTo: {
				// Parameter 0 is shown as an EnvironmentIndex name, and parameter 1 as the
				// translated name from LocalisationStrings.GetRoomName(0, n). Later parameters
				// stay raw.
				if (index == 0) {
					return ((EnvironmentIndex)int.Parse(p)).ToString();
				} else if (index == 1) {
					return Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetRoomName(0, int.Parse(p)));
				}
				break;
			}
			case TutorialActionTypes.FingerElement: {
				if (index == 0) {
					return ((FingerDirection)int.Parse(p)).ToString();
				}
				break;
			}
			case TutorialActionTypes.ForceNextRaid: {
				break;
			}
			case TutorialActionTypes.WaitForCondition: {
				if (index == 0) {
					return ((TutorialConditionTypes)int.Parse(p)).ToString();
				}
				break;
			}
			default: {
				break;
			}
		}

		return p;
	}

	private string GetParameter(string p, TutorialConditionData action, int index)
	{
		// Only CurrentPopup conditions show their parameter as a popup name; every other condition
		// keeps the raw text.
		switch (action.ConditionType) {
			case TutorialConditionTypes.CurrentPopup: {
				PopupType value = (PopupType)int.Parse(p);
				return value.ToString();
			}
			default: {
				break;
			}
		}

		return p;
	}

	private string GetConditionText(List<TutorialConditionData> data)
	{
		string finalText = string.Empty;

		for (int i = 0; i < data.Count; ++i) {
			TutorialConditionData cond = data[i];

			string typeStr = string.Format("<color='grey'><b>Type:</b></color> {0}", cond.ConditionType.ToString());

			// need additional params
			if (cond.Parameters.Length > 0) {
				string paramStr = "<color='grey'><b>Parameters:</b></color>";
				for (int j = 0; j < cond.Parameters.Length; ++j) {
					paramStr += "\n\t" + GetParameter(cond.Parameters[j], cond, j);
				}

				finalText += string.Format("{0}\n{1}\n", typeStr, paramStr);
			}

			// add some spacing
			if (i + 1 < data.Count) {
				finalText += "\n";
			}
		}

		return finalText;
	}

	public void SkipButtonPressed()
	{
		m_manager.Skip();
	}

	public void ResetAll()
	{
		// Populate follows each reset so that the finished colours and details show the new state.
		ManagerCollection.Get<TutorialManager>().DebugResetAll();
		Populate();
	}

	public void ResetCurrentNUF()
	{
		ManagerCollection.Get<TutorialManager>().DebugResetTutorial(CurrentTutorial().TutorialID);
		Populate();
	}

	private static bool ContainsIgnoreCase(string text, string[] values)
	{
		for (int i = 0; i < values.Length; i++) {
			// Ordinal, case-insensitive substring test, so "TutorialWaitAction" matches "wait".
			if (text.IndexOf(values[i], System.StringComparison.OrdinalIgnoreCase) >= 0) {
				return true;
			}
		}

		return false;
	}

	public void SkipCurrentNUF()
	{
		string finalize = CurrentTutorial().TutorialID;
		TutorialManager manager = ManagerCollection.Get<TutorialManager>();
		Tutorial tutorial = manager.DEBUGGetTutorial(finalize);

		string[] ignore = { "wait", "interaction", "darkenate", "finger", "PrestigeBackAction", "NUFPrestigePerform", "message", "NUFForceRaidTapToWin" };
		// If no tutorial is found for the ID, nothing is performed, marked or refreshed.
		if (tutorial != null) {

			// Runs Perform and then TidyUp on each action in list order, except actions whose
			// class name contains any entry of the ignore list.
			List<TutorialAction> actions = tutorial.DEBUG_Actions();
			for (int i = 0; i < actions.Count; ++i) {
				TutorialAction currentAction = actions[i];

				string actionName = currentAction.GetType().Name;
				if (!ContainsIgnoreCase(actionName, ignore)) {
					currentAction.Perform();
					currentAction.TidyUp();
				}
			}

			// save this tutorial
			manager.MarkAndSaveCompleted(finalize);
			Populate();
		}
	}

	public void IncreaseTutorialIndex(bool increment)
	{
		int index = m_tutorialDropDown.value;
		int optionsCount = m_tutorialDropDown.options.Count;

		if (increment) {
			// Wraps around: with 4 options, 3 steps up to 0 and 0 steps down to 3.
			m_tutorialDropDown.value = (index + 1 + optionsCount) % optionsCount;
		} else {
			m_tutorialDropDown.value = (index - 1 + optionsCount) % optionsCount;
		}

		Populate();
	}

	public override void SaveProfile()
	{
		KeyValueStorage.SetValue("DebugNUF.SelectedTutorial", m_tutorialDropDown.value);
	}

	public override void LoadProfile()
	{
		// Defaults to the first tutorial when nothing is stored.
		m_tutorialDropDown.value = (int)KeyValueStorage.GetValue("DebugNUF.SelectedTutorial", 0);
	}
}

/*
 * Shows the app's current load step as spaced words, plus a minutes:seconds:milliseconds timer,
 * refreshing both every frame. The object deactivates itself on wake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugLoadScreenInfo : MonoBehaviour
{
	[SerializeField]
	private Text m_stepText;
	[SerializeField]
	private Text m_timeText;

	private App.LoadStep m_step;
	private DateTime m_startTime;

	private void Awake()
	{
		gameObject.SetActive(false);
	}

	private void Update()
	{
		// The step label is rebuilt only when the load step changes.
		if (m_step != App.CurrentLoadStep) {
			m_step = App.CurrentLoadStep;
			m_stepText.SetText(ParseByCase(m_step.ToString()));
		}

		var diffTime = DateTime.UtcNow - m_startTime;
		m_timeText.SetText(string.Format("{0}:{1}:{2}", diffTime.Minutes.ToString("D2"), diffTime.Seconds.ToString("D2"), diffTime.Milliseconds.ToString("D2")));
	}

	public static string ParseByCase(string strInput)
	{
		string parsedString = string.Empty;
		// Inserts a space before each capital that follows a lowercase letter, so "LoadingAssets"
		// becomes "Loading Assets". "UIReady" stays as it is, because neither capital follows a
		// lowercase letter.
		for (int i = 0; i <= strInput.Length - 1; i++) {
			var currentChar = strInput[i];
			var prevChar = currentChar;
			if (i > 0) {
				prevChar = strInput[i - 1];
			}

			if (char.IsUpper(currentChar) && char.IsLower(prevChar)) {
				parsedString += " ";
			}

			parsedString += currentChar;
		}

		return parsedString;
	}
}

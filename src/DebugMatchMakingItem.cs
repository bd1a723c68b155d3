/*
 * Holds the inspector references for one matchmaking debug row: a toggle button with pass, type
 * and opponent labels, a content area with breakdown text, bot, human and not-in-next-list filter
 * buttons, a sort dropdown with an ascending button, and an ID filter field.
 */
using UnityEngine;
using UnityEngine.UI;

using MelriLor.PCubed.Analytics;
using MelriLor.PCubed.Services.Message;

public class DebugMatchMakingItem : MonoBehaviour
{
	enum SortOptions
	{
		Rank,
		Level,
		Tier,
		ID,
		Alias,
		PowerLevel,
		RaidedMessages
	}

	[SerializeField]
	private UberButton m_toggleButton;
	[SerializeField]
	private Text m_passText;
	[SerializeField]
	private Text m_passTypeText;
	[SerializeField]
	private Text m_passOpponentsText;

	[SerializeField]
	private GameObject m_contentContainer;
	[SerializeField]
	private Text m_contentText;
	[SerializeField]
	private Text m_breakdownText;

	[SerializeField]
	private UberButton m_showBotsButton;
	[SerializeField]
	private UberButton m_showHumansButton;
	[SerializeField]
	private UberButton m_showNotInNextListButton;

	[SerializeField]
	private Dropdown m_sortDropdown;
	[SerializeField]
	private UberButton m_ascendingButton;

	[SerializeField]
	private InputField m_filterIDField;
}

/*
 * Extends the UI Button so each selection state is shown by toggling assigned GameObjects instead
 * of running the base visuals, with a separate set for call-to-action styling. DoStateTransition
 * enables the object matching the state and the CTA flag and disables the rest, skipping
 * unassigned ones. The text helpers write into the Text, or else the SmartText, under one or more
 * state objects.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.UI;

/// <summary>
/// Unity adds a ButtonSoundTrigger alongside whenever this component is added.
/// </summary>
[RequireComponent(typeof(ButtonSoundTrigger))]
public class UberButton : Button
{
	[SerializeField] private GameObject m_normalState;
	[SerializeField] private GameObject m_highlightedState;
	[SerializeField] private GameObject m_pressedState;
	[SerializeField] private GameObject m_disabledState;

	[SerializeField] private GameObject m_normalCTAState;
	[SerializeField] private GameObject m_highlightedCTAState;
	[SerializeField] private GameObject m_pressedCTAState;

	[SerializeField] private bool m_isCTA;
	public bool IsCTA
	{
		get { return m_isCTA; }
		set
		{
			m_isCTA = value;
			// Redraws immediately so a CTA change shows without waiting for the next pointer
			// event.
			DoStateTransition(currentSelectionState, true);
		}
	}

	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		// A non-interactable button always shows the disabled object, whatever state was
		// requested.
		if (!interactable)
		{
			state = SelectionState.Disabled;
		}
		
		// States not listed here leave every object as it was.
		switch (state)
		{
			// Disabled has no CTA variant, so all CTA objects are hidden.
			case SelectionState.Disabled:
				EnableGameObject(m_normalState, false);
				EnableGameObject(m_highlightedState, false);
				EnableGameObject(m_pressedState, false);
				EnableGameObject(m_disabledState, true);

				EnableGameObject(m_normalCTAState, false);
				EnableGameObject(m_highlightedCTAState, false);
				EnableGameObject(m_pressedCTAState, false);
				break;
			case SelectionState.Highlighted:
				// Falls back to the normal object when no highlighted one is assigned: with IsCTA
				// true and no highlighted CTA object, the normal CTA object is shown.
				EnableGameObject(m_normalState, !IsCTA && m_highlightedState == null);
				EnableGameObject(m_highlightedState, !IsCTA && m_highlightedState != null);
				EnableGameObject(m_pressedState, false);
				EnableGameObject(m_disabledState, false);

				EnableGameObject(m_normalCTAState, IsCTA && m_highlightedCTAState == null);
				EnableGameObject(m_highlightedCTAState, IsCTA && m_highlightedCTAState != null);
				EnableGameObject(m_pressedCTAState, false);
				break;
			case SelectionState.Normal:
				EnableGameObject(m_normalState, !IsCTA);
				EnableGameObject(m_highlightedState, false);
				EnableGameObject(m_pressedState, false);
				EnableGameObject(m_disabledState, false);

				EnableGameObject(m_normalCTAState, IsCTA);
				EnableGameObject(m_highlightedCTAState, false);
				EnableGameObject(m_pressedCTAState, false);
				break;
			case SelectionState.Pressed:
				EnableGameObject(m_normalState, false);
				EnableGameObject(m_highlightedState, false);
				EnableGameObject(m_pressedState, !IsCTA);
				EnableGameObject(m_disabledState, false);

				EnableGameObject(m_normalCTAState, false);
				EnableGameObject(m_highlightedCTAState, false);
				EnableGameObject(m_pressedCTAState, IsCTA);
				break;
		}
	}

	private void EnableGameObject(GameObject go, bool enable)
	{
		if (go != null)
		{
			go.SetActive(enable);
		}
	}

	public void SetText(string text)
	{
		// Highlighted objects are not included; SetHighlightText sets those.
		SetText(m_normalState, text);
		SetText(m_normalCTAState, text);
		SetText(m_pressedState, text);
		SetText(m_pressedCTAState, text);
		SetText(m_disabledState, text);
	}

	public void SetNormalText(string text)
	{
		SetText(!m_isCTA ? m_normalState : m_normalCTAState, text);
	}

	public void SetHighlightText(string text)
	{
		SetText(!m_isCTA ? m_highlightedState : m_highlightedCTAState, text);
	}

	public void SetPressedText(string text)
	{
		SetText(!m_isCTA ? m_pressedState : m_pressedCTAState, text);
	}

	public void SetDisabledText(string text)
	{
		SetText(m_disabledState, text);
	}

	void SetText(GameObject buttonState, string text)
	{
		if (buttonState != null)
		{
			// Passing true includes inactive children, so hidden state objects still get their
			// text; SmartText is tried only when no Text is found.
			Text stateText = buttonState.GetComponentInChildren<Text>(true);
			if (stateText != null)
			{
				if (stateText.text != text)
				{
					stateText.text = text;
				}
			}
			else
			{
				SmartText smartText = buttonState.GetComponentInChildren<SmartText>(true);
				if (smartText != null)
				{
					if (smartText.text != text)
					{
						smartText.text = text;
					}
				}
			}
		}
	}

	public void ToggleCTA()
	{
		// Unlike the IsCTA setter, this only flips the flag; the visible objects change on the
		// next state transition.
		m_isCTA = !m_isCTA;
	}
}

/*
 * Speech popup that takes lines from the TutorialManager's speech queue one at a time. Show
 * displays the first line, and each accepted tap or back press displays the next. When the queue
 * is empty, it plays the dismiss sound, sets the outro triggers and waits; OnAnimationComplete
 * then asks the view controller to hide it. The bubble layout, intro trigger, darkening and sound
 * depend on the speaking character's bubble type. The character image is chosen by the identifier
 * plus the face, falling back to the identifier alone.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using MelriLor.Core.Collections;
using MelriLor.Core.Storage;
using MelriLor.UI;

public sealed class TutorialPopup : MonoBehaviour, IAnimationStateCompleteListener
{
	/// <summary>
	/// Seconds after a line appears before a tap is accepted and the tap prompt shows.
	/// </summary>
	private const float TAP_FREQUENCY = 0.6f;
	
	[Serializable]
	public class CharacterImages : SerializableDictionary<string, Image> {}

	[SerializeField] private CharacterImages m_characters;
	[SerializeField] private GameObject m_tapToContinuePrompt;
	[SerializeField] private SmartText[] m_textFields; 
	[SerializeField] private Animator m_animator;
	[SerializeField] private GameObject m_withCharacter;
	[SerializeField] private GameObject m_noCharacter;
	[SerializeField] private GameObject m_boss;

	[SerializeField] private Image m_darkenator;

	private float m_elapsedTime;

	private bool m_isOpen;

	private TutorialCharacterData m_currentCharacter;
	private bool m_isWaitingForClose;
	/// <summary>
	/// Holds the last speaker, so the character's voice sound plays only when the speaker changes.
	/// </summary>
	private string m_lastShownCharacterID = string.Empty;
	
	public bool Open{ get { return m_isOpen; }}
	
	public void Show()
	{
		m_isWaitingForClose = false;
		ResetAllTriggers();
		gameObject.SetActive(true);
		ShowNextText();
	}

	public void Hide()
	{
		m_isWaitingForClose = false;
		ResetAllTriggers();
		gameObject.SetActive(false);
		m_isOpen = false;
	}

	/// <summary>
	/// Animator triggers stay set until a transition uses them, so clearing all of them stops a
	/// leftover trigger from firing on a later transition.
	/// </summary>
	private void ResetAllTriggers()
	{
		m_animator.ResetTrigger("IntroWithCharacter");
		m_animator.ResetTrigger("IntroNoCharacter");
		m_animator.ResetTrigger("IntroBoss");
		m_animator.ResetTrigger("OutroWithCharacter");
		m_animator.ResetTrigger("OutroNoCharacter");
		m_animator.ResetTrigger("OutroBoss");
		
		m_animator.ResetTrigger("NewText");
	}

	private void Update()
	{
		m_elapsedTime += Time.deltaTime;
		bool showPrompt = m_elapsedTime >= TAP_FREQUENCY;

		// The prompt is toggled only when its state changes, not on every frame.
		if (m_tapToContinuePrompt.activeSelf != showPrompt)
		{
			m_tapToContinuePrompt.SetActive(showPrompt);
		}
	}

	public void OnInteraction()
	{
		// Taps within TAP_FREQUENCY of a new line are ignored, because ShowText resets the elapsed
		// time.
		if (m_elapsedTime >= TAP_FREQUENCY)
		{
			TutorialEvents.FireOnTutorialDismissed();
			ShowNextText();	
		}
	}

	public bool BackPressed()
	{
		if (m_elapsedTime >= TAP_FREQUENCY)
		{
			OnInteraction();	
		}

		// Returns true whether or not the press advanced the text.
		return true;
	}

	private void ShowNextText()
	{
		TutorialSpeechData data = ManagerCollection.Get<TutorialManager>().SpeechQueue.PopText();

		if (data == null)
		{
			// Cleared so the first line of the next conversation plays its character's sound.
			m_lastShownCharacterID = null;
			ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.TutorialPopup_Dismiss, null,null,false,false,false);
			m_darkenator.enabled = false;
			AnimateOut();
			return;
		}

		ShowText(data);
	}

	private void ShowText(TutorialSpeechData data)
	{
		m_elapsedTime = 0;
		
		string text = Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(data.ID);
		if (text.Contains("{playername}"))
		{
			// The placeholder is filled with the stored name, which is empty if none was saved.
			string pvpname = (string)KeyValueStorage.GetValue("dkc.pvp.name", string.Empty);
			text = text.Replace("{playername}", pvpname);
		}
		
		for (int i = 0; i < m_textFields.Length; ++i)
		{
			m_textFields[i].SetText(text);
		}

		TutorialCharacterData characterData = ManagerCollection.Get<TutorialManager>().TutorialData.GetCharacter(data.Character);
		m_withCharacter.SetActive(characterData.BubbleType == TutorialCharacterData.SpeechBubbleType.WithCharacter);
		m_noCharacter.SetActive(characterData.BubbleType == TutorialCharacterData.SpeechBubbleType.NoCharacter);
		m_boss.SetActive(characterData.BubbleType == TutorialCharacterData.SpeechBubbleType.Boss);
		
		// For example, the Boss bubble type gives "IntroBoss", one of the triggers cleared in
		// ResetAllTriggers.
		string typeString = "Intro"+characterData.BubbleType.ToString();
		
		// The intro replays when the popup is closed or the character data differs by reference;
		// the same speaker only gets "NewText".
		if (!m_isOpen || m_currentCharacter != characterData)
		{
			m_currentCharacter = characterData;
			ResetAllTriggers();
			m_animator.SetTrigger(typeString);
			m_isOpen = true;
		}
		else
		{
			m_animator.SetTrigger ("NewText");
		}
		
		m_darkenator.enabled = (characterData.BubbleType == TutorialCharacterData.SpeechBubbleType.WithCharacter);

		if (m_lastShownCharacterID != data.Character)
		{
			ManagerCollection.Get<SoundManager>().PlaySoundType(characterData.AudioKey,null,null,false,false,false);				
			m_lastShownCharacterID = data.Character;
		}
		else
		{
			ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.TutorialPopup_Dismiss,null,null,false,false,false);
		}
		

		// Every image is hidden first. Then, for an identifier "hero" and face "happy", the key
		// "hero:happy" is tried, then "hero"; if neither exists, no image shows.
		foreach(Image im in m_characters.m_values)
		{
			im.gameObject.SetActive(false);
		}
		string key = characterData.CharacterIdentifier+":"+data.Face;

		if(m_characters.ContainsKey(key))
		{
			m_characters[key].gameObject.SetActive(true);
		}
		else if(m_characters.ContainsKey(characterData.CharacterIdentifier))
		{
			m_characters[characterData.CharacterIdentifier].gameObject.SetActive(true);
		}
	}

	private void AnimateOut()
	{
		m_isOpen = false;
		m_isWaitingForClose = true;
		// All three outro triggers are set, not only the current type's. The unused ones are
		// cleared by ResetAllTriggers on the next Show or Hide.
		m_animator.SetTrigger("OutroWithCharacter");
		m_animator.SetTrigger("OutroNoCharacter");
		m_animator.SetTrigger("OutroBoss");
	}
	
	public void OnAnimationComplete (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// While waiting to close, any completed animation state hides the popup; otherwise the
		// bubble visibility is set again from the current character.
		if (m_isWaitingForClose)
		{
			ManagerCollection.Get<TutorialManager>().ViewController.HidePopup();
		}
		else if (m_currentCharacter != null)
		{
			m_withCharacter.SetActive(m_currentCharacter.BubbleType == TutorialCharacterData.SpeechBubbleType.WithCharacter);
			m_noCharacter.SetActive(m_currentCharacter.BubbleType == TutorialCharacterData.SpeechBubbleType.NoCharacter);			
			m_boss.SetActive(m_currentCharacter.BubbleType == TutorialCharacterData.SpeechBubbleType.Boss);
		}
	}
}

using System;

/// <summary>
/// A character who speaks in the tutorial: the name its images are keyed by, the speech bubble it
/// speaks in and the sound its lines open with.
/// </summary>
[Serializable]
public class TutorialCharacterData
{
	/// <summary>
	/// The names match the popup's animator triggers (IntroWithCharacter, ...).
	/// </summary>
	public enum SpeechBubbleType
	{
		WithCharacter,
		NoCharacter,
		Boss
	}

	public string CharacterIdentifier;
	public SpeechBubbleType BubbleType;
	public SFXAudioKey AudioKey;
}

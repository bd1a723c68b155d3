using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tutorial table: every tutorial, in the order they are checked, and the characters who speak
/// in them.
/// </summary>
public class TutorialDatabase : ScriptableObject
{
	public const string ResourcesDataFile = "Data/TutorialDatabase";

	[SerializeField]
	private List<TutorialData> m_tutorials = new List<TutorialData>();
	[SerializeField]
	private List<TutorialCharacterData> m_characters = new List<TutorialCharacterData>();

	public List<TutorialData> AllTutorials
	{
		get { return m_tutorials; }
	}

	/// <summary>
	/// Null when no character has that identifier.
	/// </summary>
	public TutorialCharacterData GetCharacter(string characterIdentifier)
	{
		for (int i = 0; i < m_characters.Count; ++i)
		{
			if (m_characters[i].CharacterIdentifier == characterIdentifier)
			{
				return m_characters[i];
			}
		}
		return null;
	}
}

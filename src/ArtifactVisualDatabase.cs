/*
 * Holds artifact visual entries, each pairing an ID with a sprite and a sprite key.
 * FindVisualDefinition scans them in stored order and returns the first entry whose ID matches, or
 * null when none does.
 */
using UnityEngine;

public class ArtifactVisualDatabase : SerializableDatabase<ArtifactVisualDefinition>
{
	public const string ResourcesDataFile = "Data/ArtifactVisualDatabase";

	private static bool MatchID(ArtifactVisualDefinition def, string id) {
		return def.ID == id;
	}

	public ArtifactVisualDefinition FindVisualDefinition(string id)
	{
		for (int i = 0; i < m_definitions.Count; ++i)
		{
			if (m_definitions[i].ID == id)
			{
				return m_definitions[i];
			}
		}
		
		return null;
	}
}

[System.Serializable]
public class ArtifactVisualDefinition : DatabaseDefinition {

	[SerializeField]
	private string	m_artifactId;
	[SerializeField]
	private Sprite	m_artifactSprite;
	[SerializeField]
	private string	m_artifactSpriteKey;

	public override string ID {
		get {
			return m_artifactId;
		}
	}

	public Sprite Sprite {
		get { return m_artifactSprite; }
	}

	public string SpriteKey {
		get { return m_artifactSpriteKey; }
	}
}

/*
 * Holds the unlock entries for monsters. Each entry gives a monster id, the location that unlocks
 * it, a weight, and a separate weight for first-time use, all read from data through getters.
 */
using UnityEngine;

public class CharacterUnlockDatabase : SerializableDatabase<CharacterUnlockDefinition> {

	public const string ResourcesDataFile = "Data/CharacterUnlockDatabase";
}

[System.Serializable]
public class CharacterUnlockDefinition : DatabaseDefinition {

	[SerializeField]
	private string	m_monsterId;
	[SerializeField]
	private string m_locationUnlock;
	[SerializeField]
	private int m_weight;
	[SerializeField]
	private int m_firstTimeWeight;

	public override string ID {
		get {
			return m_monsterId;
		}
	}
	public string UnlockLocation {
		get {
			return m_locationUnlock;
		}
	}

	public int Weight {
		get {
			return m_weight;
		}
	}


	public int FirstTimeWeight {
		get {
			return m_firstTimeWeight;
		}
	}
}

using UnityEngine;

/// <summary>
/// What a raid shows of one character (raider, defender, trap or shot): it stands in its room at
/// the character's position between the room's start and end, and shows only while its location
/// is the one on screen.
/// </summary>
public class RaidCharacter : MonoBehaviour
{
	protected Character m_character;

	public Character Character { get { return m_character; } }

	public virtual bool ShouldShow(int environmentIndex)
	{
		return m_character != null && m_character.EnvironmentIndex == environmentIndex;
	}

	/// <summary>
	/// The point a roomPosition of 0 to 1 gives between start and end.
	/// </summary>
	public static Vector3 CalculatePosition(Vector3 start, Vector3 end, float roomPosition)
	{
		return Vector3.Lerp(start, end, roomPosition);
	}

	protected void MoveToWorldPositionBetween(Vector3 start, Vector3 end, float roomPosition)
	{
		transform.localPosition = CalculatePosition(start, end, roomPosition);
	}
}

using UnityEngine;

/// <summary>
/// The view of a raider: it stands on the floor of the raider's room, at the raider's position
/// counted from the room's end, and its look shows while the raider lives in the shown location.
/// </summary>
public class RaidAttacker : RaidCharacter
{
	private static readonly int s_victoryHash = Animator.StringToHash("Victory");

	public void Initialise(Raider raider)
	{
		m_character = raider;
		InitialiseVisualsFromDefinition(raider.Definition.ID, SpawnFacingDirection.Left, CharacterType.Attacker);
		UpdatePosition();
	}

	private void Update()
	{
		UpdatePosition();
	}

	public void PlayVictoryAnimation()
	{
		Animator animator = GetComponentInChildren<Animator>();
		if (animator != null && m_character.IsAlive())
		{
			animator.SetTrigger(s_victoryHash);
		}
	}

	private void UpdatePosition()
	{
		RaidLocators locators = StandOnFloor(l => l.AttackerLocator);
		if (locators != null)
		{
			MoveToWorldPositionBetween(locators.EndLocator.localPosition, locators.StartLocator.localPosition, m_character.RoomPosition);
		}
	}
}

using UnityEngine;

/// <summary>
/// What a raid shows of one character (raider, defender, trap or shot): it stands in its room at
/// the character's position between the room's start and end, and shows only while its location
/// is the one on screen. Its look is made from the character's visual definition.
/// </summary>
public class RaidCharacter : MonoBehaviour
{
	private static int s_nextSortingOrder;

	protected Character m_character;
	private GameObject m_visuals;
	private CharacterVisualComponents m_visualComponents;

	[SerializeField]
	private ACharacterSoundController m_soundController;

	public Character Character { get { return m_character; } }

	public ACharacterSoundController SoundController { get { return m_soundController; } }

	/// <summary>
	/// The parts of the look that code drives; null while there is no look.
	/// </summary>
	public CharacterVisualComponents VisualComponents { get { return m_visualComponents; } }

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

	/// <summary>
	/// The sound controller learns its character, and the character is drawn over those before it.
	/// </summary>
	protected virtual void OnEnable()
	{
		if (m_soundController != null)
		{
			m_soundController.Initialize(this);
		}
		SetSortingOffset();
	}

	/// <summary>
	/// Draws the character over those shown before it: its renderers take the next sorting order.
	/// </summary>
	protected virtual void SetSortingOffset()
	{
		s_nextSortingOrder++;
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			r.sortingOrder = s_nextSortingOrder;
		}
	}

	/// <summary>
	/// The floor of the character's room in the shown location; null when there is none.
	/// </summary>
	protected IFloor GetCurrentFloor()
	{
		return EnvironmentManager.GetFloor(m_character.RoomIndex);
	}

	/// <summary>
	/// While the character lives in its room of the shown location, it shows under the locator
	/// that picks of that room's floor, and the floor's locators are returned; else its look is
	/// hidden and null is returned.
	/// </summary>
	protected RaidLocators StandOnFloor(System.Func<RaidLocators, Transform> locator)
	{
		IFloor floor = GetCurrentFloor();
		bool show = floor != null && m_character.IsAlive() && ShouldShow(EnvironmentManager.CurrentEnvironmentIndex);
		ShowVisuals(show);
		if (!show)
		{
			return null;
		}

		transform.SetParent(locator(floor.RaidLocators), false);
		return floor.RaidLocators;
	}

	protected void ShowVisuals(bool show)
	{
		if (m_visuals != null)
		{
			m_visuals.SetActive(show);
		}
	}

	/// <summary>
	/// Makes the look of the monster definitionId under this object, from its visual definition's
	/// template for the type (its shot or its shot's impact for those), mirrored when it faces
	/// left. Without a visual definition or template there is no look.
	/// </summary>
	protected void InitialiseVisualsFromDefinition(string definitionId, SpawnFacingDirection facingDirection, CharacterType type)
	{
		CharacterManager characterManager = ManagerCollection.Get<CharacterManager>();
		CharacterDefinition definition = characterManager.CharacterDatabase.GetDefinitionByStringId(definitionId, true);
		CharacterVisualDefinition visuals = definition != null ? characterManager.FindVisualsFromDefinition(definition) as CharacterVisualDefinition : null;
		if (visuals == null)
		{
			return;
		}

		GameObject template = type == CharacterType.Projectile ? visuals.ProjectileTemplate
			: type == CharacterType.ProjectileImpact ? visuals.ProjectileImpactTemplate
			: visuals.Template;
		if (template == null)
		{
			return;
		}

		if (m_visuals != null)
		{
			Destroy(m_visuals);
		}
		m_visuals = Instantiate(template, transform, false);
		m_visuals.SetActive(true);
		m_visuals.transform.localScale = new Vector3(facingDirection == SpawnFacingDirection.Left ? -1.0f : 1.0f, 1.0f, 1.0f);
		m_visualComponents = m_visuals.GetComponentInChildren<CharacterVisualComponents>(true);
	}
}

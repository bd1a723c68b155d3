using UnityEngine;

/// <summary>
/// The look of a shot: whether it flies or plays where it is, whether it winds up before flying,
/// whether it goes at once when it hits or plays its impact out, when it is hidden (shots at close
/// range unless made for melee, shots at mid range or nearer where asked), and its bounds.
/// </summary>
public class ProjectileVisualComponents : CharacterVisualComponents
{
	public enum PlayAnimType
	{
		DestroyOnHit,
		PlayToEnd
	}

	public enum MovementType
	{
		Travel,
		Static
	}

	[SerializeField]
	private PlayAnimType m_playType;
	[SerializeField]
	private MovementType m_moveType;
	[SerializeField]
	private bool m_hasWindUpAnimation;
	[SerializeField]
	private bool m_playInMeleeRange;
	[SerializeField]
	private bool m_hideInMidRange;
	[SerializeField]
	private CharacterBounds m_bounds;

	public PlayAnimType PlayType { get { return m_playType; } }
	public MovementType MoveType { get { return m_moveType; } }
	public bool HasWindUpAnimation { get { return m_hasWindUpAnimation; } }
	public bool PlayInMeleeRange { get { return m_playInMeleeRange; } }
	public bool HideInMidRange { get { return m_hideInMidRange; } }
	public CharacterBounds Bounds { get { return m_bounds; } }
}

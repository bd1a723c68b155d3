using UnityEngine;

/// <summary>
/// The parts of a character's look that code drives: its animator.
/// </summary>
public class CharacterVisualComponents : MonoBehaviour
{
	[SerializeField]
	private Animator m_animator;

	public Animator Animator { get { return m_animator; } }
}

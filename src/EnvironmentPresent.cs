using UnityEngine;
using Clicker.Core;

/// <summary>
/// Holds per-environment anchor points that presents use to spawn, patrol, fall and hold burst
/// text.
/// </summary>
public class EnvironmentPresent : MonoBehaviour
{
    /// <summary>Location where presents should appear from and escape to when coming from the left</summary>
    [SerializeField] Transform m_leftSpawn;
	
    /// <summary>Location where presents should appear from and escape to when coming from the right</summary>
    [SerializeField] Transform m_rightSpawn;

    /// <summary>Location where presents should patrol to when coming from the left</summary>
    [SerializeField] Transform m_leftPatrol;

    /// <summary>Location where presents should patrol to when coming from the right</summary>
    [SerializeField] Transform m_rightPatrol;

    /// <summary>Location where presents should perform their break state</summary>
    [SerializeField] Transform m_leftFloor;
    [SerializeField] Transform m_rightFloor;

    /// <summary>Transform for the presents to spawn underneath</summary>
    [SerializeField] Transform m_presentContainer;
	
    /// <summary>Transform for the present boxes to be placed underneath</summary>
    [SerializeField] Transform m_presentBoxContainer;

    /// <summary>Visual bounds of the presents</summary>
    [SerializeField] CharacterBounds m_visualBounds;
	
	
	public Transform LeftSpawnLocation { get {	return m_leftSpawn; } }
	public Transform RightSpawnLocation { get {	return m_rightSpawn; } }
	/// <summary>
	/// The patrol x positions also clamp the burst reward text in CourierPresent.
	/// </summary>
	public Transform LeftPatrolLocation { get {	return m_leftPatrol; } }
	public Transform RightPatrolLocation { get { return m_rightPatrol; } }
	/// <summary>
	/// CourierPresent takes only the height of this point as the floor its box falls to.
	/// </summary>
	public Transform LeftFloorLocation { get { return m_leftFloor; } }
    public Transform RightFloorLocation { get { return m_rightFloor; } }
    public Transform PresentContainer { get { return m_presentContainer; } }
    /// <summary>
    /// Tapped boxes are moved under this so they fall independently of their courier.
    /// </summary>
    public Transform PresentBoxContainer { get { return m_presentBoxContainer; } }
	public CharacterBounds VisualBounds { get { return m_visualBounds; } }
}

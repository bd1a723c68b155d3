using UnityEngine;

/// <summary>
/// Shows on a game area's button, through its BadgeUI, the badge GameAreaManager keeps for the area.
/// </summary>
public class GameAreaBadge : MonoBehaviour
{
    [SerializeField] private GameAreas m_area;
    [SerializeField] private BadgeUI m_badgeUI;

    private GameAreaManager m_gameAreaManager;

    private void OnEnable()
    {
        m_gameAreaManager = ManagerCollection.Get<GameAreaManager>();
        m_gameAreaManager.OnGameAreaUpdated += OnGameAreaUpdated;
        OnGameAreaUpdated(m_gameAreaManager.GetArea(m_area));
    }

    private void OnDisable()
    {
        m_gameAreaManager.OnGameAreaUpdated -= OnGameAreaUpdated;
    }

    private void OnGameAreaUpdated(IGameAreaState state)
    {
        if (state.GameArea == m_area)
        {
            m_badgeUI.SetBadge(state.Badge, 0);
        }
    }
}

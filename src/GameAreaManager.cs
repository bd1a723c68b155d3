using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the state of every game area, each available from the start, and tells listeners when
/// one changes.
/// </summary>
public class GameAreaManager : MonoBehaviour
{
    private readonly Dictionary<GameAreas, GameAreaState> m_states = new Dictionary<GameAreas, GameAreaState>();

    public event System.Action<IGameAreaState> OnGameAreaUpdated;

    public IGameAreaState GetArea(GameAreas area)
    {
        return GetState(area);
    }

    public void BadgeArea(GameAreas area, BadgeTypes badge)
    {
        var state = GetState(area);
        if (state.Badge == badge)
        {
            return;
        }
        state.Badge = badge;
        if (OnGameAreaUpdated != null)
        {
            OnGameAreaUpdated(state);
        }
    }

    GameAreaState GetState(GameAreas area)
    {
        GameAreaState state;
        if (!m_states.TryGetValue(area, out state))
        {
            state = new GameAreaState(area);
            m_states[area] = state;
        }
        return state;
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the game's bars: SceneTransitionManager sets which parts show for each popup, each part
/// shown while its flag is set; and the PvP defence setup screen.
/// </summary>
public class UserInterfaceManager : SingletonInstance<UserInterfaceManager>
{
    [Serializable]
    public class BarElement
    {
        public UIStateFlags Flag;
        public GameObject Element;
    }

    [SerializeField] private TopBar m_topBar;
    [SerializeField] private List<BarElement> m_elements = new List<BarElement>();
    [SerializeField] private PVPDefenseSetupUI m_pvpDefenseSetupUI;

    public TopBar TopBar
    {
        get { return m_topBar; }
    }

    /// <summary>
    /// Null when the screen has no defence setup UI.
    /// </summary>
    public PVPDefenseSetupUI PVPDefenseSetupUI
    {
        get { return m_pvpDefenseSetupUI; }
    }

    public void SetUIState(UIStateFlags flags)
    {
        for (int i = 0; i < m_elements.Count; ++i)
        {
            m_elements[i].Element.SetActive((flags & m_elements[i].Flag) != 0);
        }
    }
}

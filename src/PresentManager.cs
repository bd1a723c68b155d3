using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// The couriers: runs the PresentFactory (its tables, the saved IVI schedule, the spawn timers),
/// spawns a basic courier in the shown location whenever one is due and IVI couriers in every
/// location when they are, ticks them, shows only those of the location in view, and puts away
/// those that have left.
/// </summary>
public class PresentManager : MonoBehaviour, IDataLoadable, IProfileDelegate, IInitialised, IUpdatable
{
    [SerializeField]
    private PresentFactory m_presentFactory;

    private readonly List<BasePresent> m_basicPresents = new List<BasePresent>();
    private readonly List<BasePresent> m_iviPresents = new List<BasePresent>();
    private readonly SpellController m_spellController = new SpellController();

    public SpellController SpellController { get { return m_spellController; } }

    public PresentDatabase PresentDatabase { get { return m_presentFactory.PresentDatabase; } }

    public void LoadData(IDataLoader loader)
    {
        m_presentFactory.LoadData(loader);
    }

    public void SaveProfile()
    {
        m_presentFactory.SaveProfile();
    }

    public void LoadProfile()
    {
        m_presentFactory.LoadProfile();
    }

    public void PostLoadProfile()
    {
        m_presentFactory.PostLoadProfile();
    }

    public void Initialise()
    {
        m_presentFactory.Initialise();
        EnvironmentManager.Instance.OnEnvironmentIndexChanged += RefreshVisibility;
    }

    public void UpdateTime(double deltaTime)
    {
        m_presentFactory.UpdateDelta(deltaTime);
        if (m_presentFactory.CanSpawnBasicPresent)
        {
            var present = m_presentFactory.CreateBasicPresent(EnvironmentManager.CurrentEnvironmentIndex);
            if (present != null)
            {
                m_basicPresents.Add(present);
                RefreshVisibility();
            }
        }
        if (m_presentFactory.CanSpawnIVIPresent && m_presentFactory.CreateIVIPresents(m_iviPresents))
        {
            RefreshVisibility();
        }
        UpdatePresents(m_basicPresents, deltaTime);
        UpdatePresents(m_iviPresents, deltaTime);
    }

    /// <summary>
    /// Couriers come only while the game runs: time away brings none and moves none.
    /// </summary>
    public void AddTime(double deltaTime)
    {
    }

    /// <summary>
    /// A tap at a point of the world (the taps of the game's view come here): the first courier that
    /// can still be tapped and whose bounds hold the point, checked in x and y, is tapped.
    /// </summary>
    public bool TapPresent(Vector3 worldPosition)
    {
        return TapPresent(m_basicPresents, worldPosition) || TapPresent(m_iviPresents, worldPosition);
    }

    /// <summary>
    /// An IVI courier's box has burst: offers its video.
    /// </summary>
    public void IVICourierTapped()
    {
        ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.CourierIVI);
    }

    private void UpdatePresents(List<BasePresent> presents, double deltaTime)
    {
        for (int i = presents.Count - 1; i >= 0; i--)
        {
            presents[i].UpdateTime(deltaTime);
            if (presents[i].IsFinished)
            {
                m_presentFactory.DestroyPresent(presents[i]);
                presents.RemoveAt(i);
            }
        }
    }

    private static bool TapPresent(List<BasePresent> presents, Vector3 worldPosition)
    {
        for (int i = 0; i < presents.Count; i++)
        {
            // Tapped and hidden couriers have their bounds switched off.
            if (presents[i].CharacterBounds.enabled)
            {
                Bounds bounds = presents[i].CharacterBounds.GetBounds();
                worldPosition.z = bounds.center.z;
                if (bounds.Contains(worldPosition))
                {
                    presents[i].PresentTapped();
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Shows the couriers of the location in view in the player's own dungeon and hides the others.
    /// </summary>
    private void RefreshVisibility()
    {
        RefreshVisibility(m_basicPresents);
        RefreshVisibility(m_iviPresents);
    }

    private void RefreshVisibility(List<BasePresent> presents)
    {
        for (int i = 0; i < presents.Count; i++)
        {
            presents[i].ToggleVisiblity(EnvironmentManager.IsInOwnDungeon && presents[i].EnvironmentIndex == EnvironmentManager.CurrentEnvironmentIndex);
        }
    }
}

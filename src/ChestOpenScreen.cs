using UnityEngine;

/// <summary>
/// The full-screen chest opening that shows what a chest gave; it stays until the player closes
/// it.
/// </summary>
public class ChestOpenScreen : Popup
{
    [SerializeField]
    private ChestOpenSummary m_summary;

    /// <summary>
    /// Lists what the chest gave.
    /// </summary>
    public void Show(Chest chest)
    {
        m_summary.Initialise(chest.Rewards, null);
    }
}

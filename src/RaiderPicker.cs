using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The raiders the player picks on the PvP hub's attacker page, up to the party size; the hub
/// goes raiding with them.
/// </summary>
public class RaiderPicker : MonoBehaviour
{
    [SerializeField]
    private int m_maxPicked = 5;
    [SerializeField]
    private RaiderPickerItem m_itemTemplate = null;
    [SerializeField]
    private RaiderSelectStats m_stats = null;

    private readonly List<Character> m_picked = new List<Character>();
    private readonly List<RaiderPickerItem> m_items = new List<RaiderPickerItem>();

    public List<Character> Picked { get { return m_picked; } }

    /// <summary>
    /// Lists the player's owned monsters, a copy of the item template each.
    /// </summary>
    public void Populate()
    {
        m_items.ForEach(item => Destroy(item.gameObject));
        m_items.Clear();
        foreach (Defender defender in ManagerCollection.Get<CharacterManager>().Defenders.FindAll(d => d.IsOwned))
        {
            RaiderPickerItem item = Instantiate(m_itemTemplate, transform);
            item.Initialise(defender);
            item.MarkPicked(m_picked);
            m_items.Add(item);
        }
    }

    public void ShowStats(Character character)
    {
        m_stats.Show(character);
    }

    public bool IsThisCharacterPicked(Character character)
    {
        return m_picked.Contains(character);
    }

    public bool isPickedListFull()
    {
        return m_picked.Count >= m_maxPicked;
    }

    /// <summary>
    /// Takes a picked raider out, or adds one while the party has room. Returns whether it is
    /// picked now.
    /// </summary>
    public bool TogglePicked(Character character)
    {
        bool picked = !m_picked.Remove(character) && !isPickedListFull();
        if (picked)
        {
            m_picked.Add(character);
        }
        m_items.ForEach(item => item.MarkPicked(m_picked));
        return picked;
    }
}

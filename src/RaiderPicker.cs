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

    private readonly List<Character> m_picked = new List<Character>();

    public List<Character> Picked { get { return m_picked; } }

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
        if (m_picked.Remove(character))
        {
            return false;
        }
        if (isPickedListFull())
        {
            return false;
        }
        m_picked.Add(character);
        return true;
    }
}

using UnityEngine;

/// <summary>
/// One of the player's monsters in the PvP hub's raider picker; a tap shows its details, where it
/// is picked or taken out.
/// </summary>
public class RaiderPickerItem : APickerItem<Character>
{
    public override void Refresh()
    {
        m_rarity.Populate((ICollectable)m_item);
    }

    public void Select()
    {
        GetComponentInParent<RaiderPicker>().ShowStats(m_item);
    }
}

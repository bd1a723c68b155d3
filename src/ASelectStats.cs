using UnityEngine;

/// <summary>
/// The details panel of one item on the PvP hub's attacker page: its rarity, and a button that
/// adds the raider or spell card shown to the picked ones or takes it out.
/// </summary>
public abstract class ASelectStats<T> : MonoBehaviour where T : class
{
    [SerializeField]
    protected MonsterRarityImage m_monsterRarity;
    [SerializeField]
    protected DKCButton m_assignButton;
    [SerializeField]
    protected RaiderPicker m_raiderPicker;

    protected T m_item;

    public abstract Rarity ItemRarity { get; }

    /// <summary>
    /// Shows the panel for an item.
    /// </summary>
    public void Show(T item)
    {
        m_item = item;
        gameObject.Show();
        Populate();
    }

    public virtual void Populate()
    {
        m_monsterRarity.SetRarity(ItemRarity);
    }

    /// <summary>
    /// A raider is picked or unpicked; the panel then shows its new state. With nothing shown it
    /// does nothing.
    /// </summary>
    public virtual void AssignPressed()
    {
        if (m_item == null)
        {
            return;
        }
        Character character = m_item as Character;
        if (character != null)
        {
            m_raiderPicker.TogglePicked(character);
        }
        SpellCard card = m_item as SpellCard;
        if (card != null)
        {
            ManagerCollection.Get<SpellCardManager>().TogglePicked(card);
        }
        Populate();
    }
}

/*
 * Base for a picker entry that holds one item and switches its picked, not-picked, full and
 * darkened overlays to match the list of items already chosen. Subclasses supply Refresh to draw
 * the item itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class APickerItem<T> : MonoBehaviour
{
    [SerializeField] protected CollectableFramePopulator m_rarity = null;
    [SerializeField] protected GameObject m_picked = null;
    [SerializeField] protected GameObject m_notPicked = null;
    [SerializeField] protected GameObject m_full = null;
    [SerializeField] protected GameObject m_darkenator = null;

    protected T m_item = default(T);

    public T Item { get { return m_item; } }

    /// <summary>
    /// If the list contains this item, it shows as picked and darkened. Otherwise the not-picked or
    /// full overlay depends on the exact list size: a Defender is full at 5 and a SpellCard at 3.
    /// For any other item type, those two overlays are left as they were.
    /// </summary>
    public void MarkPicked(List<T> pickedItems)
    {
        bool isFound = pickedItems.Contains(m_item);
        if (isFound == true)
        {
            m_picked.Show();
            m_notPicked.Hide();
            m_full.Hide();
            m_darkenator.Show();
        }
        else
        {
            m_picked.Hide();
            m_darkenator.Hide();

            if (m_item is Defender)
            {
                bool isMax = pickedItems.Count == 5;
                m_notPicked.SetActive(!isMax);
                m_full.SetActive(isMax);
            }

            if (m_item is SpellCard)
            {
                bool isMax = pickedItems.Count == 3;
                m_notPicked.SetActive(!isMax);
                m_full.SetActive(isMax);
            }
        }
    }

    /// <summary>
    /// Refresh runs only for a non-null item, so subclasses can rely on m_item being set there.
    /// </summary>
    public void Initialise(T item)
    {
        m_picked.SetActive(false);
        m_item = item;
        if (m_item != null)
        {
            Refresh();
        }
    }

    public abstract void Refresh();
}

/*
 * Base for a slot that shows one character. Its event hooks follow both the component's enabled
 * state and the item it holds, and the filled root is active only while an item is set.
 */
using UnityEngine;

public abstract class ARaidingPickerSlot<T> : MonoBehaviour
{
    [SerializeField] GameObject m_filledRoot = null;
    [SerializeField] protected MonsterRarityImage m_monsterRarity = null;
    protected T m_character = default(T);

    public T Item { get { return m_character; } }

    private void OnEnable()
    {
        RegisterEvents();
    }

    private void OnDisable()
    {
        UnRegisterEvents();
    }

    public void SetIndex(int index)
    {
        bool hasValue = m_character != null;
        m_filledRoot.SetActive(hasValue);
    }

    /// <summary>
    /// Unregistering before the swap lets subclasses detach handlers from the old item before
    /// re-registering against the new one.
    /// </summary>
    public void SetItem(T item)
    {
        UnRegisterEvents();

        m_character = item;

        RegisterEvents();

        bool hasValue = m_character != null;
        m_filledRoot.SetActive(hasValue);

        Refresh();
    }

    public abstract void RegisterEvents();
    public abstract void UnRegisterEvents();

    public abstract void OnClicked();
    public abstract void Refresh();
}

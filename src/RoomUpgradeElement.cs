using Clicker.Core;
using UnityEngine;

/// <summary>
/// A piece of a room's scenery that changes with the room's rarity: one object per rarity, of
/// which the current one is shown, and an effect played when an upgrade raises it.
/// </summary>
public class RoomUpgradeElement : MonoBehaviour
{
    [SerializeField] private GameObject[] m_rarityObjects = new GameObject[0];
    [SerializeField] private GameObject m_upgradeEffect;
    [SerializeField] private AudioClip m_goblinTapSound;
    [SerializeField] private CharacterBounds m_tapBounds;

    /// <summary>
    /// Where a tap reaches the goblin here; null when it cannot be tapped.
    /// </summary>
    public CharacterBounds TapBounds { get { return m_tapBounds; } }

    /// <summary>
    /// The sound of a goblin here when tapped.
    /// </summary>
    public AudioClip GoblinTapSound { get { return m_goblinTapSound; } }

    public void SetCurrentRarity(CurrencyGeneratorRarity rarity, bool fromEvent)
    {
        for (int i = 0; i < m_rarityObjects.Length; i++)
        {
            m_rarityObjects[i].SetActive(i == (int)rarity);
        }
        if (fromEvent && m_upgradeEffect != null)
        {
            m_upgradeEffect.SetActive(true);
        }
    }
}

/*
 * Sets up a trap cell: its frame at trap.Level plus the given offset, its rarity frame, and the
 * duplicate counter, which is switched on in every case.
 */
using UnityEngine;

public class ChestOpenTrapCell : MonoBehaviour
{
    [SerializeField]
    TrapFrameDisplay m_frameDisplay;

    [SerializeField]
    CollectableFramePopulator m_monsterRarity;

    [SerializeField]
    CollectableDuplicateDisplay m_duplicateDisplay;

    public void Initialise(Trap trap, int duplicates, int levels)
    {
        m_frameDisplay.SetTrap(trap, trap.Level + levels);
        m_monsterRarity.Populate(trap);
        m_duplicateDisplay.gameObject.SetActive(true);
        m_duplicateDisplay.Initialise(trap, duplicates);
    }
}

/*
 * Fills one trap entry in the chest summary with a title for new traps, a duplicate count, and a
 * cell showing the trap's resulting level. The two-argument ShowTrap looks the trap up by the
 * reward's ID through TrapManager and forwards to the three-argument overload.
 */
using MelriLor.Core;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class ChestOpenTrap : MonoBehaviour
{
    [SerializeField]
    Text m_titleText;

    [SerializeField]
    Text m_quantityText;

    [SerializeField]
    ChestOpenTrapCell m_monsterCell;

    public void ShowTrap(CharacterReward reward, bool isNewHire, Trap trap)
    {
        m_titleText.gameObject.SetActive(isNewHire);
        if (isNewHire)
        {
            // Non-common traps get a title naming their translated rarity; common ones get the
            // plain title.
            if (trap.Definition.Rarity != Rarity.Common)
            {
                m_titleText.SetLocalisedText(
                    "NEW_TRAP_SPECIAL",
                    Singleton<Localisation>.Instance.Translate(
                        LocalisationStrings.GetRarity(trap.Definition.Rarity)));
            }
            else
            {
                m_titleText.SetLocalisedText("NEW_TRAP");
            }
        }

        m_quantityText.text = "x" + reward.Duplicates;

        // The cell adds this offset to trap.Level. Example: with a trap at level 4 and
        // reward.Levels 6, a purchase shows level 10 and any other type shows 6.
        if (reward.Type == CharacterReward.RewardType.Purchase)
        {
            m_monsterCell.Initialise(trap, reward.Duplicates, reward.Levels);
        }
        else
        {
            m_monsterCell.Initialise(trap, reward.Duplicates, reward.Levels - trap.Level);
        }
    }

    public void ShowTrap(CharacterReward reward, bool isNewHire)
    {
        TrapManager trapManager = ManagerCollection.Get<TrapManager>();
        Trap trap = trapManager.GetTrapByStringId(reward.ID);
        this.ShowTrap(reward, isNewHire, trap);
    }
}

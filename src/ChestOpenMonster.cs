using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One monster tile in the reward grid, with a "new" title shown only for a first adoption.
/// </summary>
public class ChestOpenMonster : MonoBehaviour
{
    [SerializeField]
    Text m_titleText;

    [SerializeField]
    Text m_quantityText;

    [SerializeField]
    MonsterFrameDisplay m_frameDisplay;

    [SerializeField]
    CollectableFramePopulator m_rarityFrame;

    [SerializeField]
    CollectableDuplicateDisplay m_duplicateDisplay;

    /// <summary>
    /// As for traps: a Purchase reward's Levels are the levels gained, any other's the level
    /// reached.
    /// </summary>
    public void ShowMonster(CharacterReward reward, bool isNewHire)
    {
        Defender defender = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId(reward.ID);
        m_titleText.gameObject.SetActive(isNewHire);
        if (isNewHire)
        {
            m_titleText.SetLocalisedText("NEW_MONSTER");
        }

        m_quantityText.text = "x" + reward.Duplicates;

        int levels = reward.Type == CharacterReward.RewardType.Purchase ? reward.Levels : reward.Levels - defender.Level;
        m_frameDisplay.SetDefender(defender, defender.Level + levels, levels > 0);
        m_rarityFrame.Populate(defender);
        m_duplicateDisplay.Initialise(defender, reward.Duplicates);
    }
}

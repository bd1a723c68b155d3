using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One spell card tile in the reward grid, with a "new" title shown only for a first adoption.
/// </summary>
public class ChestOpenSpellCard : MonoBehaviour
{
    [SerializeField]
    Text m_titleText;

    [SerializeField]
    Text m_quantityText;

    [SerializeField]
    Text m_levelText;

    [SerializeField]
    CollectableFramePopulator m_rarityFrame;

    [SerializeField]
    CollectableDuplicateDisplay m_duplicateDisplay;

    /// <summary>
    /// As for traps: a Purchase reward's Levels are the levels gained, any other's the level
    /// reached.
    /// </summary>
    public void ShowSpellCard(CharacterReward reward, bool isNewHire)
    {
        ICollectable card = ManagerCollection.Get<SpellCardManager>().GetCollectableById(reward.ID);
        m_titleText.gameObject.SetActive(isNewHire);
        if (isNewHire)
        {
            m_titleText.SetLocalisedText("NEW_SPELLCARD");
        }

        m_quantityText.text = "x" + reward.Duplicates;

        int levels = reward.Type == CharacterReward.RewardType.Purchase ? reward.Levels : reward.Levels - card.Level;
        m_levelText.text = (card.Level + levels).ToString();
        m_rarityFrame.Populate(card);
        m_duplicateDisplay.Initialise(card, reward.Duplicates);
    }
}

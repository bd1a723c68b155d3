using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// How many monsters of one rarity a chest gives, from its reward's options: the sure count to the
/// most a lucky roll gives; hidden when the chest gives none of that rarity.
/// </summary>
public class MonsterChestRarity : MonoBehaviour
{
    [SerializeField]
    private Rarity m_rarity;

    [SerializeField]
    private Text m_countText;

    public void Initialise(ChestDefinition chest)
    {
        RewardDefinition reward = ManagerCollection.Get<RewardManager>().FindReward(chest.RewardID);
        int min = 0;
        int max = 0;
        if (reward != null)
        {
            foreach (RewardDefinition.CharacterRewardOption option in reward.CreateListOfCharacterRewardOptions())
            {
                if (option.Rarity == m_rarity)
                {
                    min += Mathf.FloorToInt(option.Chance) * option.MinDuplicates;
                    max += Mathf.CeilToInt(option.Chance) * option.MaxDuplicates;
                }
            }
        }
        gameObject.SetActive(max > 0);
        m_countText.text = min == max ? "x" + max : string.Format("x{0}-{1}", min, max);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

using Clicker.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The look of a bought room: its level, stars and the price of upgrading it on its button.
/// </summary>
public class RoomUIPurchasedState : MonoBehaviour
{
    [SerializeField] private Text m_price;
    [SerializeField] private RoomUIInfo m_info;

    private CurrencyGenerator m_generator;

    public void Initialise(CurrencyGenerator generator)
    {
        m_generator = generator;
        m_info.Initialise(generator);
        m_info.Refresh();
        RefreshPriceOnPurchaseButton();
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void RefreshPriceOnPurchaseButton()
    {
        m_price.text = m_generator.GetCost(EnvironmentManager.Context.MultiBuyValue).CurrencyToString();
    }

    public void OnRoomLeveledUp(int oldCount, int newCount)
    {
        m_info.RefreshLevel();
        RefreshPriceOnPurchaseButton();
    }

    public void OnRoomRarityLeveledUp(CurrencyGeneratorLevelDefinition oldLevel, CurrencyGeneratorLevelDefinition newLevel)
    {
        m_info.RefreshRarity();
    }

    /// <summary>
    /// The upgrade button.
    /// </summary>
    public void OnPurchasePressed()
    {
        SingletonInstance<EnvironmentManager>.Instance.PurchaseRoom(m_generator.Index);
    }
}

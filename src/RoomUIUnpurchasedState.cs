using Clicker.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The look of a room not bought yet: the price of buying it on its purchase button.
/// </summary>
public class RoomUIUnpurchasedState : MonoBehaviour
{
    [SerializeField] private Text m_price;

    private CurrencyGenerator m_generator;

    public void Initialise(CurrencyGenerator generator)
    {
        m_generator = generator;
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

    /// <summary>
    /// The purchase button.
    /// </summary>
    public void OnPurchasePressed()
    {
        SingletonInstance<EnvironmentManager>.Instance.PurchaseRoom(m_generator.Index);
    }
}

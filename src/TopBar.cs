using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bar at the top of the screen; it shows how much currency a raid stole.
/// </summary>
public class TopBar : MonoBehaviour
{
    [SerializeField] private Text m_currencyStolenText;

    public void PlayCurrencyStolen(string amount)
    {
        m_currencyStolenText.text = amount;
        GetComponent<Animator>().SetTrigger("CurrencyStolen");
    }
}

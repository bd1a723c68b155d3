using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A PvP star chest on the hub: the stars in its wallet against the cost of the tier's chest, on a
/// bar that fills up to the new amount over a short animation. With no chest (no event) the bar
/// stays empty.
/// </summary>
public class StarChestPopulator : MonoBehaviour
{
    [SerializeField]
    private GameObject m_spinner;
    [SerializeField]
    private GameObject m_populatedState;
    [SerializeField]
    private Text m_starsText;
    [SerializeField]
    private PercentageFillBar m_fillBar;
    [SerializeField]
    private float m_fillSeconds = 1f;

    private float m_shownFill;
    private float m_targetFill;

    public bool IsAnimating()
    {
        return m_shownFill != m_targetFill;
    }

    public void FinishAnimation()
    {
        ShowFill(m_targetFill);
    }

    public void ShowSpinner()
    {
        m_spinner.Show();
        m_populatedState.Hide();
    }

    public void Populate(StarWallet wallet, Chest chest)
    {
        m_spinner.Hide();
        m_populatedState.Show();

        int stars = Mathf.FloorToInt((float)wallet.Value);
        int cost = chest == null ? 0 : Mathf.RoundToInt((float)chest.Definition.PurchaseCost);
        m_starsText.SetText("{0}/{1}", stars, cost);
        m_targetFill = cost > 0 ? Mathf.Clamp01((float)stars / cost) : 0f;
    }

    private void Update()
    {
        if (IsAnimating())
        {
            ShowFill(Mathf.MoveTowards(m_shownFill, m_targetFill, Time.deltaTime / m_fillSeconds));
        }
    }

    private void ShowFill(float fill)
    {
        m_shownFill = fill;
        m_fillBar.SetPercentage(fill);
    }
}

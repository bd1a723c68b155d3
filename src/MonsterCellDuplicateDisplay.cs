/*
 * Shows a defender's duplicate count as "current/required" text and a fill bar, and can count the
 * number up over a short time. Initialise sets the target count, the required count and, when
 * animating, a start value below the target plus a per-second rate. Update then raises the shared
 * m_current toward m_target each frame, and ShowValue redraws from those fields. ShowValue swaps
 * the progress bar for the full bar once the whole count reaches the requirement.
 */
using Clicker.Core.Localisation;
using DKCoroutines;
using UnityEngine;
using UnityEngine.UI;

public class MonsterCellDuplicateDisplay : MonoBehaviour
{
    private const float LERP_SECONDS = 1f;

    [SerializeField] private Text m_countText;
    [SerializeField] private Text m_fullCountText;
    [SerializeField] private bool m_showFutureValue;
    [SerializeField] private bool m_allowLerp = true;
    [SerializeField] private GameObject m_fullBarContainer;
    [SerializeField] private GameObject m_progressBarContainer;
    [SerializeField] private Image m_bar;

    private int m_target;
    private int m_max;
    private Defender m_defender;
    /// <summary>
    /// Starts at -1 so it differs from any non-negative duplicate count, and the first Initialise
    /// redraws.
    /// </summary>
    private float m_current = -1f;

    public void Initialise(Defender defender, int countToLerp = -1)
    {
        // Compares the value currently displayed, which may still be mid-animation, against the
        // defender's real count.
        bool changed = m_current != defender.Duplicates || m_defender != defender;
        m_defender = defender;

        // Example: Duplicates 3 and countToLerp 2 give a target of 5. If the defender isn't owned,
        // the target becomes 4 and the animated count becomes 1.
        if (m_showFutureValue && countToLerp > 0)
        {
            m_target = defender.Duplicates + countToLerp;
            if (!defender.IsOwned)
            {
                m_target--;
                countToLerp--;
            }
        }
        else
        {
            m_target = defender.Duplicates;
        }

        m_current = m_target;
        
        m_max = defender.DuplicatesRequiredForNextLevel();

        // This also runs when m_showFutureValue is off. The target then stays at Duplicates and
        // the animation climbs up to it from below.
        if (countToLerp > 0 && m_allowLerp)
        {          
            // The whole step is spread over LERP_SECONDS, so the count reaches the target in about
            // one second whatever its size.
            m_lerpPerSecond = countToLerp / LERP_SECONDS;
            m_current -= countToLerp;
            ShowValue();
        }
        else if(changed)
        {
            ShowValue();
        }
    }

    private void ShowValue()
    {
        m_fullCountText.text = $"{(int)m_current}/{m_max}";
        m_countText.text = $"{(int)m_current}/{m_max}";

        // Uses the truncated count, so a value of 4.9 against a requirement of 5 still shows the
        // progress bar.
        var full = (int)m_current >= m_max;
        m_fullBarContainer.SetActive(full);
        m_progressBarContainer.SetActive(!full);

        m_bar.fillAmount = m_current / m_max;
    }

    float m_lerpPerSecond;
    private void Update()
    {
        if (m_current < m_target)
        {
            m_current += m_lerpPerSecond * Time.deltaTime;
            m_current = Mathf.Clamp(m_current, 0, m_target);
            ShowValue();
        }
    }
}

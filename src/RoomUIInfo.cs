/*
 * Shows a room generator's count, its progress toward the next level and its star pips; Initialise
 * must supply the generator before any refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomUIInfo : MonoBehaviour
{
    [SerializeField] private GameObject m_contentParent;
    [SerializeField] private GameObject m_levelGroup;
    [SerializeField] private Text m_count;
    [SerializeField] private Image m_countSlider;
    [SerializeField] private Pip[] m_pips;

    private Clicker.Core.CurrencyGenerator m_generator;

    public void Initialise(Clicker.Core.CurrencyGenerator generator)
    {
        m_generator = generator;
    }

    public void EnableUI(bool enable)
    {
        m_contentParent.SetActive(enable);
    }

    public void SetLevelVisibility(bool visible)
    {
        m_levelGroup.SetActive(visible);
    }

    public void Refresh()
    {
        RefreshLevel();
        RefreshRarity();
    }

    public void RefreshLevel()
    {
        Clicker.Core.CurrencyGeneratorLevelDefinition levelDef = m_generator.CurrentLevel;
        m_count.text = m_generator.Count.ToString();
        // InverseLerp clamps to the 0–1 range. For example, level Count 10, NextCount 25 and a
        // current count of 16 give a fill of 0.4.
        m_countSlider.fillAmount = Mathf.InverseLerp(levelDef.Count, levelDef.NextCount, m_generator.Count);
    }

    public void RefreshRarity()
    {
        // Lights one pip per star from the left; for example, StarCount 2 with five pips shows the
        // first two tops.
        for (int i = 0; i < m_pips.Length; ++i)
        {
            bool enable = i < m_generator.CurrentLevel.StarCount;
            m_pips[i].Top.SetActive(enable);
        }
    }

    [System.Serializable]
    public class Pip
    {
        [SerializeField] private GameObject m_top;

        public GameObject Top { get { return m_top; } }
    }
}

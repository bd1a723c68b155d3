using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A spell card's frame: its level.
/// </summary>
public class SpellCardFrameDisplay : MonoBehaviour
{
    [SerializeField]
    private Text m_levelText;

    /// <summary>
    /// A level of -1 shows the card's own level.
    /// </summary>
    public void SetSpellCard(SpellCard spellCard, int level = -1)
    {
        m_levelText.text = (level < 0 ? spellCard.Level : level).ToString();
    }
}

using UnityEngine;

/// <summary>
/// A text that may hold inline image tags such as &lt;img=premium/&gt;, which stand for currency icons.
/// </summary>
public class SmartText : MonoBehaviour
{
    [SerializeField] private string m_text = "";

    public string text
    {
        get { return m_text; }
        set { m_text = value; }
    }

    public RectTransform rectTransform
    {
        get { return transform as RectTransform; }
    }

    public void SetText(string value)
    {
        text = value;
    }
}

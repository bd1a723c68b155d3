using UnityEngine.UI;

/// <summary>
/// A text that may hold inline image tags such as &lt;img=premium/&gt;, which stand for currency icons.
/// </summary>
public class SmartText : Text
{
    public void SetText(string value)
    {
        text = value;
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button with a state: it can be pressed unless disabled or locked, a CTA state marks it as the
/// call to action, its specified text shows a value such as a cost, and its label says what it
/// does.
/// </summary>
public class DKCButton : MonoBehaviour
{
    public enum ButtonStates
    {
        Normal,
        Enabled,
        Disabled,
        Locked,
        CTA,
    }

    [SerializeField] private Button m_button;
    [SerializeField] private Text m_specifiedText;
    [SerializeField] private Text m_labelText;

    public ButtonStates CurrentState { get; private set; }

    public void SetState(ButtonStates state)
    {
        CurrentState = state;
        m_button.interactable = state != ButtonStates.Disabled && state != ButtonStates.Locked;
    }

    public void SetSpecifiedText(string text)
    {
        m_specifiedText.text = text;
    }

    /// <summary>
    /// Shows the translation of key on the button's label.
    /// </summary>
    public void SetLocalisedText(string key)
    {
        m_labelText.SetLocalisedText(key);
    }
}

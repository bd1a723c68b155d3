using MelriLor.Localisation;
using UnityEngine.UI;

/// <summary>
/// Sets a UI Text by string table key through its LocaliseText (added when missing), so the text
/// follows later language changes; SetText writes plain text.
/// </summary>
public static class LocaliseTextExtensions
{
    public static void SetLocalisedText(this Text text, string key, params object[] parameters)
    {
        LocaliseText localiser = GetLocaliser(text);
        localiser.Parameters = parameters;
        localiser.SetKey(key);
    }

    /// <summary>
    /// Redraws the text's own key with new parameters.
    /// </summary>
    public static void SetLocalisedTextParams(this Text text, params object[] parameters)
    {
        LocaliseText localiser = GetLocaliser(text);
        localiser.Parameters = parameters;
        localiser.OnLocalise();
    }

    public static void SetText(this Text text, string value, params object[] parameters)
    {
        text.text = parameters.Length == 0 ? value : string.Format(LocalisationCultureInfo.CultureInfo, value, parameters);
    }

    private static LocaliseText GetLocaliser(Text text)
    {
        return text.GetComponent<LocaliseText>() ?? text.gameObject.AddComponent<LocaliseText>();
    }
}

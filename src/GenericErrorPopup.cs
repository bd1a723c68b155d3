using MelriLor.Core;
using MelriLor.Localisation;

/// <summary>
/// Tells the player that something went wrong: a title and a message, given as localisation keys and
/// shown in the player's language, with the buttons the options name (Continue closes it).
/// </summary>
public class GenericErrorPopup : Popup
{
    public enum Options
    {
        Continue,
    }

    public string Title { get; private set; }
    public string Message { get; private set; }

    public void Populate(string titleKey, string messageKey, Options options)
    {
        Title = Singleton<Localisation>.Instance.Translate(titleKey);
        Message = Singleton<Localisation>.Instance.Translate(messageKey);
    }
}

/// <summary>
/// Asks the player whether to leave the game. The answer is read through PopupResult once the popup
/// has closed; closing it any other way leaves the answer at Cancel.
/// </summary>
public class ExitConfirmationPopup : Popup
{
    public enum Result
    {
        Cancel,
        Confirm,
    }

    public static Result PopupResult { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        PopupResult = Result.Cancel;
    }

    public void Confirm()
    {
        PopupResult = Result.Confirm;
        Close();
    }

    public void Cancel()
    {
        PopupResult = Result.Cancel;
        Close();
    }
}

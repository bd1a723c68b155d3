/// <summary>
/// The final standings of a finished leaderboard event: its top three and the player's place,
/// shown once; the hub claims the reward when it closes.
/// </summary>
public class TopEmployeeEventResultPopup : Popup
{
    public TopEmployeeResult Result { get; private set; }

    public void Populate(TopEmployeeResult result)
    {
        Result = result;
        result.Displayed = true;
    }
}

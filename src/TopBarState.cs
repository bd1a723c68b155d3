/// <summary>
/// How much of the top bar in the environment view is shown.
/// </summary>
public enum TopBarState
{
    ShowAll,
    ShowOnlyWallet,
    HideAll,
}

/// <summary>
/// How a chest is handed out, as a chest definition gives it.
/// </summary>
public enum ChestMode
{
    Inbox
}

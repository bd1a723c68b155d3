/// <summary>
/// The full-screen chest opening that shows what a chest gave; it stays until the player closes
/// it.
/// </summary>
public class ChestOpenScreen : Popup
{
}

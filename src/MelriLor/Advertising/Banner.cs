namespace MelriLor.Advertising
{
    /// <summary>
    /// A banner ad, placed at the top or bottom of the screen.
    /// </summary>
    public class Banner
    {
        public enum AdPosition
        {
            Top,
            Bottom
        }
    }
}

namespace MelriLor.Core
{
    /// <summary>
    /// A web page shown over the game; it stays open until hidden.
    /// </summary>
    public class WebView
    {
        public bool Closed { get; private set; }

        public void Hide()
        {
            Closed = true;
        }
    }
}

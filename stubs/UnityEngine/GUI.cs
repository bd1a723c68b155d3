// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle): the
// frame loop sends no OnGUI, so nothing is drawn and no button is ever pressed.
namespace UnityEngine
{
    public class GUIStyle
    {
        public int fontSize { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static void Label(Rect position, string text) { }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void Label(string text) { }
        public static void Space(float pixels) { }
        public static bool Button(string text) { return false; }
    }
}

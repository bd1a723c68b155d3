// Stand-in for the Unity engine's UI layout: LayoutElement, the layout controller interfaces,
// LayoutRebuilder, RectOffset and the driven-properties tracker, plain holders of their settings;
// no layout is computed.
namespace UnityEngine.UI
{
    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }

    public class LayoutElement : EventSystems.UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        public bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
    }

    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}

namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left, m_Right, m_Top, m_Bottom;
        public RectOffset() { }
        public int left { get { return m_Left; } set { m_Left = value; } }
        public int right { get { return m_Right; } set { m_Right = value; } }
        public int top { get { return m_Top; } set { m_Top = value; } }
        public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
        public int horizontal { get { return m_Left + m_Right; } }
        public int vertical { get { return m_Top + m_Bottom; } }
    }

    [System.Flags]
    public enum DrivenTransformProperties { None = 0, AnchoredPosition = 6, Anchors = 3840, SizeDeltaX = 4096, SizeDeltaY = 8192, SizeDelta = 12288 }

    /// <summary>Records which RectTransforms a layout controller drives; nothing is locked here.</summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }
}

// Stand-in for the Unity engine's RectTransform: a Transform with the rectangle fields UI code reads.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
        public enum Axis { Horizontal, Vertical }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = position + new Vector3(r.xMin, r.yMin); corners[1] = position + new Vector3(r.xMin, r.yMax);
            corners[2] = position + new Vector3(r.xMax, r.yMax); corners[3] = position + new Vector3(r.xMax, r.yMin);
        }
        internal void CopyRect(RectTransform o)
        {
            anchoredPosition = o.anchoredPosition; sizeDelta = o.sizeDelta; anchorMin = o.anchorMin; anchorMax = o.anchorMax;
            pivot = o.pivot; offsetMin = o.offsetMin; offsetMax = o.offsetMax;
        }
    }
}

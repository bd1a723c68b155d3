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
        /// <summary>
        /// Unlike Unity, offsetMin and offsetMax are separate stored values. They are not derived
        /// from the anchors, anchoredPosition and sizeDelta.
        /// </summary>
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        /// <summary>
        /// Only sizeDelta and pivot shape the rect. Unity also adds the parent's size scaled by the
        /// anchor spread.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }
        /// <summary>Anchors the rectangle to one edge of its parent, inset from it, with the given size along that axis.</summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool horizontal = edge == Edge.Left || edge == Edge.Right;
            bool far = edge == Edge.Right || edge == Edge.Top;
            int axis = horizontal ? 0 : 1;
            float anchor = far ? 1f : 0f;
            Vector2 min = anchorMin, max = anchorMax, size2 = sizeDelta, pos = anchoredPosition;
            if (axis == 0) { min.x = max.x = anchor; size2.x = size; pos.x = far ? -inset - size * (1f - pivot.x) : inset + size * pivot.x; }
            else { min.y = max.y = anchor; size2.y = size; pos.y = far ? -inset - size * (1f - pivot.y) : inset + size * pivot.y; }
            anchorMin = min; anchorMax = max; sizeDelta = size2; anchoredPosition = pos;
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            // Only position is added, while Unity also applies the transform's rotation and scale.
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

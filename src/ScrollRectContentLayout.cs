/*
 * Lays out a small pool of child RectTransforms inside a scroll rect as a virtualized list. The
 * content is sized for ElementCount entries split across lanes, but only the existing children are
 * moved, each taking over a data index that falls in the current visible window. SetDirty measures
 * the viewport, gathers the children, resets every child's assigned index to -1 and asks Unity's
 * layout system to rebuild, which then calls SetLayoutHorizontal and SetLayoutVertical. Scroll
 * events rerun the positioning through OnScrolled. Children whose index changes are queued and
 * handed to the populator on the next Update, outside the layout pass.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Layout/Scroll Rect Content Layout", 141)]
[ExecuteInEditMode]
[RequireComponent(typeof (RectTransform))]
public class ScrollRectContentLayout : MonoBehaviour, ILayoutSelfController, ILayoutGroup, ILayoutController
{
    [SerializeField]
    protected RectTransform.Axis m_layoutAxis = RectTransform.Axis.Vertical;
    [SerializeField]
    protected RectOffset m_padding = new RectOffset();
    [SerializeField]
    protected float m_elementSize = 100f;
    [SerializeField]
    protected float m_spacing;
    [SerializeField]
    protected int m_elementCount;
    /// <summary>
    /// Number of entries per row; OnEnable raises zero or negative values to 1, since
    /// GetLayoutElementCount and SelectLane divide by it.
    /// </summary>
    [SerializeField]
    private int m_numLanes = 1;
    [SerializeField]
    protected ScrollRectContentPopulator m_populator;
    [SerializeField]
    private bool m_minimalLayout;

    /// <summary>
    /// Start and end of the visible span along the layout axis in local space, recomputed in
    /// SetDirty and OnScrolled; the positioning pass reads only m_viewMin.
    /// </summary>
    private float m_viewMin;
    private float m_viewMax;
    /// <summary>
    /// Width and height of the scroll rect's viewport, measured in SetDirty; keeps its last value
    /// when no scroll rect is found.
    /// </summary>
    private Vector2 m_viewSize;

    [System.NonSerialized]
    private RectTransform m_rect;

    [SerializeField]
    private SproingyScrollRect m_scrollRect;

    [System.NonSerialized]
    private List<RectTransform> m_rectChildren;

    [System.NonSerialized]
    private int m_prevStartIndex;

    /// <summary>
    /// Data index currently assigned to each entry of m_rectChildren at the same position; -1 means
    /// the child has no index since the last SetDirty or reset.
    /// </summary>
    [System.NonSerialized]
    private int[] m_childLayout;

    /// <summary>
    /// Set during the main-axis pass so that SetDirty returns early instead of rebuilding
    /// m_rectChildren and m_childLayout in the middle of the loop.
    /// </summary>
    private bool m_performingLayout;

    private DrivenRectTransformTracker m_Tracker;

    private struct GameObjectIndexPair
    {
        public GameObject GameObject;
        public int Index;

        public GameObjectIndexPair(GameObject gameObject, int index)
        {
            GameObject = gameObject;
            Index = index;
        }
    }

    /// <summary>
    /// Children whose data index changed during layout, queued with that index and drained by
    /// Update; one child can be queued more than once before Update runs, and its later entry is
    /// applied last.
    /// </summary>
    private List<GameObjectIndexPair> m_children2Populate;

    // Layout properties

    protected ScrollRectContentLayout()
    {
        m_padding = new RectOffset();
        m_rectChildren = new List<RectTransform>();
        m_children2Populate = new List<GameObjectIndexPair>();
    }

    public RectTransform.Axis LayoutAxis
    {
        get { return m_layoutAxis; }
        set
        {
            if (m_layoutAxis != value)
            {
                m_layoutAxis = value;
                SetDirty();
            }
        }
    }

    public RectOffset Padding
    {
        get { return m_padding; }
        set { SetProperty(ref m_padding, value); }
    }

    public float Spacing
    {
        get { return m_spacing; }
        set
        {
            if (m_spacing != value)
            {
                m_spacing = value;
                SetDirty();
            }
        }
    }

    public float ElementSize
    {
        get { return m_elementSize; }
        set
        {
            if (m_elementSize != value)
            {
                m_elementSize = value;
                SetDirty();
            }
        }
    }

    public int ElementCount
    {
        get { return m_elementCount; }
        set
        {
            if (m_elementCount != value)
            {
                m_elementCount = value;
                SetDirty();
            }
        }
    }

    public ScrollRectContentPopulator Populator
    {
        get { return m_populator; }
        set
        {
            if (m_populator != value)
            {
                m_populator = value;
                // Marking every child blank makes the next pass reposition and queue all of them
                // for the new populator.
                for (int i = 0; i < m_rectChildren.Count; i++)
                {
                    m_childLayout[i] = -1;
                }
                PositionChildrenAlongAxis(LayoutAxis);
            }
        }
    }

    public bool MinimalLayout
    {
        get { return m_minimalLayout; }
        set { m_minimalLayout = value; }
    }

    private RectTransform Rect
    {
        get
        {
            if (m_rect == null)
            {
                m_rect = GetComponent<RectTransform>();
            }
            return m_rect;
        }
    }

    private SproingyScrollRect ScrollRect
    {
        get
        {
            // When the cache is empty and the object has a parent, the nearest SproingyScrollRect
            // on this object or its ancestors is looked up; OnTransformParentChanged clears the
            // cache to force a new search.
            if (m_scrollRect != null)
                return m_scrollRect;
            

            if (transform.parent != null)
            {
                m_scrollRect = GetComponentInParent<SproingyScrollRect>();
            }

            return m_scrollRect;
        }
    }
    
    // Updating

    protected virtual void OnEnable()
    {
        if (m_numLanes <= 0)
            m_numLanes = 1;

        // SetDirty runs before the listener check, and its ScrollRect lookup fills m_scrollRect
        // when one is found, so the subscription below also happens when the field was not
        // assigned in the Inspector.
        SetDirty();

        if (m_scrollRect != null)
        {
            m_scrollRect.onValueChanged.AddListener(OnScrolled);
        }
    }

    protected virtual void OnDisable()
    {
        if (m_scrollRect != null)
        {
            m_scrollRect.onValueChanged.RemoveListener(OnScrolled);
        }

        // Releases the driven RectTransform properties so they become editable again while the
        // component is disabled.
        m_Tracker.Clear();
        LayoutRebuilder.MarkLayoutForRebuild(Rect);
    }

    protected void OnRectTransformDimensionsChange()
    {
        SetDirty();
    }

    protected virtual void OnTransformParentChanged()
    {
        m_scrollRect = null;
        SetDirty();
    }

    protected virtual void OnTransformChildrenChanged()
    {
        SetDirty();
    }

    protected void Update()
    {
        // Population waits until Update so the populator runs outside the layout rebuild that
        // queued the children.
        if (m_children2Populate.Count > 0)
        {
            for (int i = 0; i < m_children2Populate.Count; i++)
            {
                PopulateChild(m_children2Populate[i].GameObject, m_children2Populate[i].Index);
            }
            m_children2Populate.Clear();
        }
    }

    public void Repopulate()
    {
        if (Populator == null)
            return;

        // Children still at -1 are skipped by PopulateChild.
        for (int i = 0; i < m_rectChildren.Count; i++)
        {
            PopulateChild(m_rectChildren[i].gameObject, m_childLayout[i]);
        }
    }

    public void JumpToIndex(int index)
    {
        // The last index or any beyond it scrolls to the end through the normalized position
        // instead of computing an offset.
        if (index >= ElementCount - 1)
        {
            ScrollRect.normalizedPosition = new Vector3(1f, 0);
        }
        else
        {
            bool isHorizontal = LayoutAxis == RectTransform.Axis.Horizontal;
            float elementWidth = ElementSize + Spacing;
            // Example: ElementSize 100, Spacing 10, Padding.top 5, index 4, view height 300: the
            // element starts at 5 + 110 * 4 = 445, center is 150 - 55 = 95, so the content moves
            // to 350, clamped between 0 and content height minus 300.
            float updatedPositionAxisX = isHorizontal ? Padding.left : Padding.top;
            updatedPositionAxisX += elementWidth * index;
            float center = (isHorizontal ? m_viewSize.x : m_viewSize.y) * 0.5f;
            center -= elementWidth * 0.5f;

            float max = isHorizontal
                ? Rect.sizeDelta.x - m_viewSize.x
                : Rect.sizeDelta.y - m_viewSize.y;

            var realPositionAxisX = Mathf.Clamp(updatedPositionAxisX - center, 0, max);

            var updatedPosition = Rect.localPosition;
            if (isHorizontal)
            {
                updatedPosition.x = realPositionAxisX;
            }
            else
            {
                updatedPosition.y = realPositionAxisX;
            }

            Rect.localPosition = updatedPosition;
        }
        
        // Forgets every assignment so OnScrolled repositions and repopulates all children for the
        // new scroll position.
        for (int i = 0; i < m_childLayout.Length; i++)
        {
            m_childLayout[i] = -1;
        }

        OnScrolled(Rect.anchoredPosition);
    }

    private int GetLayoutElementCount()
    {
        // Rounds up: 7 entries in 2 lanes gives 4 rows.
        int numLaneBasedElements = (ElementCount + m_numLanes - 1) / m_numLanes;
        return numLaneBasedElements;
    }

    protected float PreferredSize
    {
        get
        {
            // Example: 10 entries in 1 lane, ElementSize 100, Spacing 10, vertical padding 10
            // gives 1000 + 90 + 10 = 1100.
            int numElements = GetLayoutElementCount();

            float size = ElementSize * numElements;
            size += Spacing * (numElements - 1);

            size += (LayoutAxis != RectTransform.Axis.Horizontal) ? Padding.vertical : Padding.horizontal;

            return size;
        }
    }

    protected void OnScrolled(Vector2 value)
    {
        // The scroll value argument is not read; the window is recomputed from the content's local
        // position and the stored viewport size.
        m_viewMin = LayoutAxis != RectTransform.Axis.Horizontal
            ? Rect.localPosition.y - m_viewSize.y / 2
            : Rect.localPosition.x - m_viewSize.x / 2;

        m_viewMax = LayoutAxis != RectTransform.Axis.Horizontal
            ? Rect.localPosition.y + m_viewSize.y
            : Rect.localPosition.x + m_viewSize.x;

        PositionChildrenAlongAxis(LayoutAxis);
    }

    protected void ResizeSelfOnAxis(RectTransform.Axis axis)
    {
        // The driven size is always on the layout axis, whichever axis this pass handles; the size
        // itself is applied only in the layout-axis pass, while children are positioned in both
        // passes.
        m_Tracker.Add(this, Rect, (LayoutAxis != RectTransform.Axis.Horizontal)
            ? DrivenTransformProperties.SizeDeltaY
            : DrivenTransformProperties.SizeDeltaX);

        if (axis == LayoutAxis)
        {
            Rect.SetSizeWithCurrentAnchors(LayoutAxis, PreferredSize);
        }

        PositionChildrenAlongAxis(axis);
    }

    protected virtual void PositionChildrenAlongAxis(RectTransform.Axis axis)
    {
        int count = m_rectChildren.Count;

        // Cross axis: every child spans the viewport size minus padding, starting after the
        // leading padding; minimal layout leaves this axis untouched.
        if (axis != LayoutAxis)
        {

            if (m_minimalLayout)
                return;

            float size = (axis == RectTransform.Axis.Horizontal) ? m_viewSize.x : m_viewSize.y;
            size -= (axis == RectTransform.Axis.Horizontal) ? Padding.horizontal : Padding.vertical;

            float offset = (axis == RectTransform.Axis.Horizontal) ? Padding.left : Padding.top;

            for (int i = 0; i < count; i++)
            {
                // Children beyond ElementCount are moved to twice the available size, outside the
                // visible span.
                if (i >= ElementCount)
                    offset = size * 2;
                
                PositionChildAlongAxis(axis, m_rectChildren[i], offset, size);
            }
        }
        else
        {
            m_performingLayout = true;

            float elementWidth = ElementSize + Spacing;

            float offset = (axis == RectTransform.Axis.Horizontal) ? Padding.left : Padding.top;
            float startOfCurElement = offset;
            // The horizontal window start is negated so both axes compare it against the same
            // increasing element offsets.
            float min = (axis == RectTransform.Axis.Vertical)
                ? m_viewMin
                : -m_viewMin;

            // The index window the pool can show is count wide and starts at 0.
            int minIdx = 0;
            int maxIdx = count - 1;

            float nextElementStart = startOfCurElement + elementWidth;
            // Advances the window one row (numLanes indices) at a time until the next row starts
            // at or past min, stopping once the window end reaches ElementCount - 1. Example: 6
            // children, 1 lane, row pitch 110, no padding, min 250: rows at 110 and 220 are
            // passed, giving window 2..7 when ElementCount is at least 8.
            while (nextElementStart < min && (maxIdx + 1) < ElementCount)
            {
                startOfCurElement = nextElementStart;
                nextElementStart += elementWidth;
                minIdx += m_numLanes;
                maxIdx += m_numLanes;
            }

            for (int i = 0; i < count; i++)
            {
                // Blank children take their list position as index; if that lies outside the
                // window they fall through to the wrapping below.
                if (m_childLayout[i] < 0)
                {// child is blank
                    int updatedChildLayout = i;
                    m_childLayout[i] = updatedChildLayout;

                    if (updatedChildLayout >= minIdx && updatedChildLayout <= maxIdx)
                    {// good to go, populate and position

                        int lane, actualIndex;
                        SelectLane(updatedChildLayout, m_numLanes, out lane, out actualIndex);

                        // Only the row from SelectLane sets the offset along the axis, so entries
                        // in the same row get the same position.
                        PositionChildAlongAxis(axis, m_rectChildren[i], offset + (actualIndex * elementWidth), ElementSize);
                        m_children2Populate.Add(new GameObjectIndexPair(m_rectChildren[i].gameObject, updatedChildLayout));

                        continue;
                    }
                }

                // Children already inside the window keep their place and are neither moved nor
                // queued. Shifting by the pool size keeps each index congruent modulo count: with
                // window 2..7 and 6 children, indices 0 and 1 become 6 and 7.
                if (m_childLayout[i] < minIdx)
                {// child is out of view on bottom, move to top and populate
                    int updatedChildLayout = m_childLayout[i];
                    while (updatedChildLayout < minIdx)
                    {
                        updatedChildLayout += count;
                    }
                    m_childLayout[i] = updatedChildLayout;

                    int lane, actualIndex;
                    SelectLane(updatedChildLayout, m_numLanes, out lane, out actualIndex);

                    PositionChildAlongAxis(axis, m_rectChildren[i], offset + (actualIndex * elementWidth), ElementSize);
                    m_children2Populate.Add(new GameObjectIndexPair(m_rectChildren[i].gameObject, updatedChildLayout));
                }
                else if (m_childLayout[i] > maxIdx)
                {// child is out of view on top, move to bottom and populate
                    int updatedChildLayout = m_childLayout[i];
                    while (updatedChildLayout > maxIdx)
                    {
                        updatedChildLayout -= count;
                    }
                    m_childLayout[i] = updatedChildLayout;

                    int lane, actualIndex;
                    SelectLane(updatedChildLayout, m_numLanes, out lane, out actualIndex);

                    PositionChildAlongAxis(axis, m_rectChildren[i], offset + (actualIndex * elementWidth), ElementSize);
                    m_children2Populate.Add(new GameObjectIndexPair(m_rectChildren[i].gameObject, updatedChildLayout));
                }
            }
            m_performingLayout = false;
        }
    }

    /// <summary>
    /// Splits a flat index into lane and row: index 7 with 3 lanes gives lane 1, row 2.
    /// </summary>
    private static void SelectLane(int actualIndex, int numLanes, out int lane, out int laneBasedIndex)
    {
        if (numLanes > 1)
        {
            lane = actualIndex % numLanes;
            laneBasedIndex = actualIndex / numLanes;
        }
        else
        {
            lane = 0;
            laneBasedIndex = actualIndex;
        }
    }

    protected void PositionChildAlongAxis(RectTransform.Axis axis, RectTransform rect, float pos, float size)
    {
        if (rect == null)
        {
            return;
        }

        // Minimal layout writes the local position directly on the axis and keeps the child's
        // size; pos is then a raw local coordinate, not an inset.
        if (m_minimalLayout)
        {
            m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors |
                                      DrivenTransformProperties.AnchoredPosition);

            var curPos = rect.localPosition;
            if (axis == RectTransform.Axis.Horizontal)
            {
                rect.localPosition = new Vector3(pos, curPos.y, curPos.z);
            }
            else
            {
                rect.localPosition = new Vector3(curPos.x, pos, curPos.z);
            }
        }
        else
        {
            // Otherwise pos is an inset from the parent's left edge (horizontal) or top edge
            // (vertical), and the size is set too.
            m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors |
                                      DrivenTransformProperties.AnchoredPosition |
                                      DrivenTransformProperties.SizeDelta);
            rect.SetInsetAndSizeFromParentEdge(axis == RectTransform.Axis.Horizontal ?
                RectTransform.Edge.Left :
                RectTransform.Edge.Top,
                pos,
                size);
        }
    }

    protected void PopulateChild(GameObject child, int index)
    {
        // Negative indices mark unassigned children and are not passed to the populator.
        if (index < 0)
            return;

        if (Populator != null)
        {
            Populator.PopulateChild(child, index);
        }
    }

    protected virtual void SetDirty()
    {
        if (!gameObject.activeInHierarchy && isActiveAndEnabled)
            return;

        if (m_performingLayout)
            return;

        if (ScrollRect != null)
        {
            // The view size is the extent of the viewport's local corners, falling back to the
            // scroll rect's own rect when no viewport is set.
            var corners = new Vector3[4];
            if (ScrollRect.viewport != null)
            {
                ScrollRect.viewport.GetLocalCorners(corners);
            }
            else
            {
                (ScrollRect.transform as RectTransform).GetLocalCorners(corners);
            }

            Vector3 a = corners[0];
            Vector3 b = corners[0];
            for (int i = 1; i < 4; ++i)
            {
                a = Vector3.Min(a, corners[i]);
                b = Vector3.Max(b, corners[i]);
            }

            m_viewSize = b - a;
        }
        
        m_viewMin = LayoutAxis == RectTransform.Axis.Horizontal
            ? Rect.localPosition.x
            : Rect.localPosition.y;

        m_viewMax = LayoutAxis == RectTransform.Axis.Horizontal
            ? Rect.localPosition.x + m_viewSize.x
            : Rect.localPosition.y + m_viewSize.y;

        // Children that are not RectTransforms, or that have an ILayoutIgnorer reporting
        // ignoreLayout, are left out of the pool.
        m_rectChildren.Clear();
        int childCount = Rect.childCount;
        for (int i = 0; i < childCount; i++)
        {
            RectTransform child = Rect.GetChild(i) as RectTransform;

            if (child == null)
                continue;

            bool ignoreChild = false;
            var components = child.GetComponents<ILayoutIgnorer>();
            foreach (ILayoutIgnorer comp in components)
            {
                if (comp.ignoreLayout)
                {
                    ignoreChild = true;
                    break;
                }
            }

            if (!ignoreChild)
            {
                m_rectChildren.Add(child);
            }
        }

        childCount = m_rectChildren.Count;
        // Reallocating to the new child count and marking every entry blank forces the next pass
        // to reassign and repopulate all children.
        m_childLayout = new int[childCount];
        for (int i = 0; i < childCount; i++)
        {
            m_childLayout[i] = -1;
        }

        // Unity then calls SetLayoutHorizontal and SetLayoutVertical, which size the content and
        // position the children.
        LayoutRebuilder.MarkLayoutForRebuild(Rect);
    }

    protected void SetProperty<T>(ref T currentValue, T newValue)
    {
        // Equal or both-null values change nothing and skip SetDirty.
        if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
        {
            return;
        }

        currentValue = newValue;
        SetDirty();
    }

    public virtual void SetLayoutHorizontal()
    {
        // Clearing before each pass lets the pass register again the properties it drives.
        m_Tracker.Clear();
        ResizeSelfOnAxis(RectTransform.Axis.Horizontal);
    }

    public virtual void SetLayoutVertical()
    {
        m_Tracker.Clear();
        ResizeSelfOnAxis(RectTransform.Axis.Vertical);
    }
}

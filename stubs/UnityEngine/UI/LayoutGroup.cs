// Stand-in for the Unity engine: UnityEngine.UI layout groups; they keep their settings, and the grid lays its
// children out in cells (the horizontal and vertical groups lay nothing out).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Corner startCorner { get { return m_StartCorner; } set { m_StartCorner = value; } }
        public Axis startAxis { get { return m_StartAxis; } set { m_StartAxis = value; } }
        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }

        // At the end of the frame, as Unity's layout pass: the active children take the cell size, anchored at the upper
        // left corner, row by row from there (as many columns as fit the width, unless the constraint fixes them).
        void LateUpdate()
        {
            List<RectTransform> children = new List<RectTransform>();
            foreach (Transform t in transform)
                if (t is RectTransform && t.gameObject.activeSelf) children.Add((RectTransform)t);
            float width = ((RectTransform)transform).rect.width;
            int columns = m_Constraint == Constraint.FixedColumnCount ? m_ConstraintCount
                : m_Constraint == Constraint.FixedRowCount ? Mathf.Max(1, (children.Count + m_ConstraintCount - 1) / m_ConstraintCount)
                : Mathf.Max(1, Mathf.FloorToInt((width + m_Spacing.x) / (m_CellSize.x + m_Spacing.x)));
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform c = children[i];
                c.anchorMin = c.anchorMax = new Vector2(0, 1);
                c.sizeDelta = m_CellSize;
                c.anchoredPosition = new Vector2((i % columns) * (m_CellSize.x + m_Spacing.x) + m_CellSize.x * c.pivot.x,
                    -(i / columns) * (m_CellSize.y + m_Spacing.y) - m_CellSize.y * (1 - c.pivot.y));
            }
        }
    }
}

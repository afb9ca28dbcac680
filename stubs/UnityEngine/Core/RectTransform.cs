// Stands in for Unity's engine API: UnityEngine.RectTransform; anchors, pivot, size and the rect worked out from the parent's rect; nothing is laid out or drawn.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        private Vector2 m_sizeDelta = new Vector2(100f, 100f);

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform rt)
            {
                CopyRect(rt);
            }
        }

        internal void CopyRect(RectTransform rt)
        {
            m_anchorMin = rt.m_anchorMin;
            m_anchorMax = rt.m_anchorMax;
            m_pivot = rt.m_pivot;
            m_sizeDelta = rt.m_sizeDelta;
        }

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { Vector2 p = anchoredPosition; m_anchorMin = value; anchoredPosition = p; }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { Vector2 p = anchoredPosition; m_anchorMax = value; anchoredPosition = p; }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
            set { m_pivot = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; hasChanged = true; }
        }

        private Vector2 ParentSize
        {
            get
            {
                RectTransform p = m_parent as RectTransform;
                return p != null ? p.rect.size : Vector2.zero;
            }
        }

        private Vector2 AnchorReference
        {
            get
            {
                RectTransform p = m_parent as RectTransform;
                if (p == null)
                {
                    return Vector2.zero;
                }
                Rect pr = p.rect;
                return new Vector2(pr.x + pr.width * Mathf.Lerp(m_anchorMin.x, m_anchorMax.x, m_pivot.x),
                    pr.y + pr.height * Mathf.Lerp(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 reference = AnchorReference;
                return new Vector2(m_localPosition.x - reference.x, m_localPosition.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, m_localPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentSize;
                float width = parentSize.x * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x;
                float height = parentSize.y * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y;
                return new Rect(-m_pivot.x * width, -m_pivot.y * height, width, height);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 p = anchoredPosition;
                return new Vector2(p.x - m_sizeDelta.x * m_pivot.x, p.y - m_sizeDelta.y * m_pivot.y);
            }
            set
            {
                Vector2 current = offsetMin;
                Vector2 offset = value - current;
                Vector2 p = anchoredPosition;
                sizeDelta = m_sizeDelta - offset;
                anchoredPosition = new Vector2(p.x + offset.x * (1f - m_pivot.x), p.y + offset.y * (1f - m_pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 p = anchoredPosition;
                return new Vector2(p.x + m_sizeDelta.x * (1f - m_pivot.x), p.y + m_sizeDelta.y * (1f - m_pivot.y));
            }
            set
            {
                Vector2 current = offsetMax;
                Vector2 offset = value - current;
                Vector2 p = anchoredPosition;
                sizeDelta = m_sizeDelta + offset;
                anchoredPosition = new Vector2(p.x + offset.x * m_pivot.x, p.y + offset.y * m_pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentSize;
            Vector2 s = m_sizeDelta;
            if (axis == Axis.Horizontal)
            {
                s.x = size - parentSize.x * (m_anchorMax.x - m_anchorMin.x);
            }
            else
            {
                s.y = size - parentSize.y * (m_anchorMax.y - m_anchorMin.y);
            }
            sizeDelta = s;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}

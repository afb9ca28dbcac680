// Stands in for Unity's engine API: UnityEngine.Rect, a rectangle of position and size.
namespace UnityEngine
{
    public struct Rect
    {
        private float m_x;
        private float m_y;
        private float m_width;
        private float m_height;

        public Rect(float x, float y, float width, float height)
        {
            m_x = x;
            m_y = y;
            m_width = width;
            m_height = height;
        }

        public float x { get { return m_x; } set { m_x = value; } }
        public float y { get { return m_y; } set { m_y = value; } }
        public float width { get { return m_width; } set { m_width = value; } }
        public float height { get { return m_height; } set { m_height = value; } }

        public float xMin { get { return m_x; } set { float max = xMax; m_x = value; m_width = max - m_x; } }
        public float yMin { get { return m_y; } set { float max = yMax; m_y = value; m_height = max - m_y; } }
        public float xMax { get { return m_x + m_width; } set { m_width = value - m_x; } }
        public float yMax { get { return m_y + m_height; } set { m_height = value - m_y; } }

        public Vector2 center { get { return new Vector2(m_x + m_width * 0.5f, m_y + m_height * 0.5f); } }
        public Vector2 size { get { return new Vector2(m_width, m_height); } }

        public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_x, m_y, m_width, m_height); }
    }
}

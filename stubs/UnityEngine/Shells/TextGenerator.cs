// Stands in for Unity's engine API: TextGenerator and its settings and results (UICharInfo, UILineInfo, UIVertex); lays text out with a fixed advance per character and wraps at spaces.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow,
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow,
    }

    public struct TextGenerationSettings
    {
        public TextAnchor textAnchor;
        public Vector2 generationExtents;
        public int fontSize;
        public HorizontalWrapMode horizontalOverflow;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    public class TextGenerator
    {
        private readonly List<UICharInfo> m_chars = new List<UICharInfo>();
        private readonly List<UILineInfo> m_lines = new List<UILineInfo>();
        private Rect m_extents;

        public int lineCount { get { return m_lines.Count; } }
        public Rect rectExtents { get { return m_extents; } }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_chars.Clear();
            m_lines.Clear();
            m_extents = new Rect(0f, 0f, settings.generationExtents.x, settings.generationExtents.y);
            str = str ?? string.Empty;
            float advance = (settings.fontSize > 0 ? settings.fontSize : 14) * 0.5f;
            float lineHeight = advance * 2f;
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f;
            m_lines.Add(new UILineInfo { startCharIdx = 0 });
            float x = 0f;
            float y = 0f;
            for (int i = 0; i < str.Length; i++)
            {
                bool newLine = str[i] == '\n';
                if (!newLine && wrap && x + advance > settings.generationExtents.x && x > 0f)
                {
                    int wordStart = str.LastIndexOf(' ', i - 1, i - m_lines[m_lines.Count - 1].startCharIdx) + 1;
                    int lineStart = wordStart > m_lines[m_lines.Count - 1].startCharIdx ? wordStart : i;
                    m_lines.Add(new UILineInfo { startCharIdx = lineStart });
                    y -= lineHeight;
                    for (int j = lineStart; j < i; j++)
                    {
                        m_chars[j] = new UICharInfo { cursorPos = new Vector2((j - lineStart) * advance, y), charWidth = advance };
                    }
                    x = (i - lineStart) * advance;
                }
                m_chars.Add(new UICharInfo { cursorPos = new Vector2(x, y), charWidth = newLine ? 0f : advance });
                if (newLine)
                {
                    m_lines.Add(new UILineInfo { startCharIdx = i + 1 });
                    y -= lineHeight;
                    x = 0f;
                }
                else
                {
                    x += advance;
                }
            }
            return true;
        }

        public UICharInfo[] GetCharactersArray()
        {
            return m_chars.ToArray();
        }

        public UILineInfo[] GetLinesArray()
        {
            return m_lines.ToArray();
        }

        public void GetVertices(List<UIVertex> vertices)
        {
            vertices.Clear();
            foreach (UICharInfo c in m_chars)
            {
                float height = c.charWidth * 2f;
                vertices.Add(new UIVertex { position = new Vector3(c.cursorPos.x, c.cursorPos.y, 0f), color = Color.white });
                vertices.Add(new UIVertex { position = new Vector3(c.cursorPos.x + c.charWidth, c.cursorPos.y, 0f), color = Color.white });
                vertices.Add(new UIVertex { position = new Vector3(c.cursorPos.x + c.charWidth, c.cursorPos.y - height, 0f), color = Color.white });
                vertices.Add(new UIVertex { position = new Vector3(c.cursorPos.x, c.cursorPos.y - height, 0f), color = Color.white });
            }
        }
    }
}

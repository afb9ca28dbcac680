// Stands in for TextMesh Pro (TMPro): TMP_Text and TextMeshProUGUI keep their text and alignment, like the engine's Text, and draw nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        Top,
        TopRight,
        MidlineLeft,
        Midline,
        MidlineRight,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = string.Empty;

        [SerializeField]
        protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}

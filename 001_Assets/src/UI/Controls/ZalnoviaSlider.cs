/*
 * Extends the standard slider so that its value is copied into an optional label, either a legacy
 * text or a TextMeshPro text, formatted to a chosen number of decimals. Awake picks two decimals
 * for fractional sliders and none for whole-number ones. SetText attaches a label and places it
 * beside the slider, and the label is rewritten on every Set and during drags. If both labels are
 * serialized, the legacy text wins because it is checked first.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class ZalnoviaSlider : Slider
{
    bool m_hasText;
    bool m_hasTextPro;

    string m_precision = "#0.00";

    [SerializeField]
    ZalnoviaText m_text;

    [SerializeField]
    ZalnoviaTextPro m_textPro;

    protected override void Awake()
    {
        base.Awake();
        m_hasText = m_text !=null;
        m_hasTextPro = m_textPro != null;

        SetPrecision(wholeNumbers ? 0:2);
    }

    public void SetText(ZalnoviaText text)
    {
        m_text = text;
        m_hasText = m_text != null;
        m_hasTextPro = false;

        if (m_hasText)
        {
            AlignText(text.rectTransform);
            text.alignment = TextAnchor.MiddleLeft;
        }
    }

    public void SetText(ZalnoviaTextPro text)
    {
        m_textPro = text;
        m_hasText = false;
        m_hasTextPro = m_textPro != null;

        if (m_hasTextPro)
        {
            AlignText(text.rectTransform);
            text.alignment = TextAlignmentOptions.MidlineLeft;
        }
    }

    /// <summary>
    /// Precision 0 to 3 gives that many decimals. Any other value, negatives included, gives four;
    /// for example, 5 gives "#0.0000".
    /// </summary>
    public void SetPrecision(int precision = 0)
    {
        switch (precision)
        {
            case 0:
                m_precision = "#0"; break;
            case 1:
                m_precision = "#0.0"; break;
            case 2:
                m_precision = "#0.00"; break;
            case 3:
                m_precision = "#0.000"; break;
            default:
                m_precision = "#0.0000"; break;
        }
    }

    protected override void Set(float input, bool sendCallback)
    {
        base.Set(input, sendCallback);
        if (m_hasText)
        {
            m_text.text = value.ToString(m_precision);
        }
        else if (m_hasTextPro)
        {
            m_textPro.text = value.ToString(m_precision);
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        if (interactable)
        {
            if (m_hasText)
            {
                m_text.text = value.ToString(m_precision);
            }
            else if (m_hasTextPro)
            {
                m_textPro.text = value.ToString(m_precision);
            }
        }
    }

    /// <summary>
    /// Reparents the label to the slider and anchors it to the right edge at full height. Its pivot
    /// is on its left side and it is offset 5 units to the right, so it sits just past the track.
    /// </summary>
    public void AlignText(RectTransform textRect)
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        textRect.SetParent(rectTransform);
        textRect.anchorMin = new Vector2(1.0f, 0f);
        textRect.anchorMax = new Vector2(1.0f, 1.0f);
        textRect.pivot = new Vector2(0f, 0.5f);
        textRect.anchoredPosition = new Vector2(5f, 0f);
    }
}

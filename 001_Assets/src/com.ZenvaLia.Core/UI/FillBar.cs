/*
 * Stretches an image horizontally across part of its parent by setting its anchors from two values
 * placed within a min to max range.
 */
using UnityEngine;
using UnityEngine.UI;

public class FillBar : MonoBehaviour
{
    [SerializeField]
    private float m_min = 0f;

    [SerializeField]
    private float m_max;

    [SerializeField]
    private float m_fillStart;

    [SerializeField]
    private float m_fillMax;

    [SerializeField]
    private ZalnoviaImage m_fill = null;

    /// <summary>
    /// Stores the range and the two end values, then applies them to the anchors at once.
    /// </summary>
    public void ShowDelta(float min, float max, float fillStart, float fillEnd)
    {
        m_fillStart = fillStart;
        m_fillMax = fillEnd;
        m_min = min;
        m_max = max;
        updateRect();
    }

	public Color Color
	{
		get
		{
			if (m_fill != null)
			{
				return m_fill.color;
			}
			return Color.white;
		}
		set
		{
			if (m_fill != null)
			{
				m_fill.color = value;
			}
		}
	}

	private void updateRect()
	{
		if (m_fill == null)
		{
			return;
		}
		// InverseLerp clamps to 0..1. Example: range 0 to 200 with start 50 and end 150 gives x
		// anchors 0.25 and 0.75, at full height.
		float a = Mathf.InverseLerp(m_min, m_max, m_fillStart);
		float num = Mathf.InverseLerp(m_min, m_max, m_fillMax);
		RectTransform component = m_fill.GetComponent<RectTransform>();
		component.anchorMin = new Vector2(a, 0f);
		component.anchorMax = new Vector2(num, 1f);
	}

	private void OnValidate()
	{
		updateRect();
	}
}

/*
 * Sets an image's fill amount each frame by blending between two values, each taken as a fraction
 * of m_max.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedFillBar : MonoBehaviour
{
	public int m_min = 0;
	[SerializeField]
	[Range(0f, 1f)]
	private float m_progress = 0.0f;
	[SerializeField]
	private ZalnoviaImage m_fill = null;

    public int m_max = 100;
    public int m_startValue = 30;
    public int m_endValue = 100;

    public Color Color
	{
		set
		{
			if (m_fill != null)
			{
				m_fill.color = value;
			}
		}
	}

	private void Update()
	{
		if (m_fill == null)
		{
			return;
		}

        // Example: start 30, end 100, max 100 and progress 0.5 gives Lerp(0.3, 1.0, 0.5) = 0.65.
        m_fill.fillAmount = Mathf.Lerp((float)m_startValue / m_max, (float)m_endValue / m_max, m_progress);
    }

	/// <summary>
	/// Running Update here shows inspector edits in the editor without entering play mode.
	/// </summary>
	private void OnValidate()
	{
		Update();
	}
}

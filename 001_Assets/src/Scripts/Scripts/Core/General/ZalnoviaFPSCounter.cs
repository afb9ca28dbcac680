/*
 * Draws an FPS label in a chosen screen corner through OnGUI, hidden for the first m_startTime
 * seconds of unscaled time and then faded in. While playing, each call adds 1/unscaledDeltaTime to
 * a running sum. Once per m_timeWindow, the average, clamped to 0–60 and rounded up, becomes the
 * shown text and the sum resets. In edit mode the label shows a fixed 60 at full opacity.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ZalnoviaFPSCounter : MonoBehaviour
{
	public enum CornerAnchor
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
	}
	
	[SerializeField]
	private CornerAnchor m_anchor = CornerAnchor.TopRight;
	
	[SerializeField]
	private bool m_background = false;
	
	[SerializeField]
	private float m_timeWindow = 1.0f;
	private float m_nextUpdate = 0.0f;
	private float m_fpsCounter = 0;	
	
	private int m_count = 0;
	
	[SerializeField]
	private float m_startTime = 3f;
	
	[SerializeField]
	[Range(0.4f, 2f)]
	private float m_scale = 1f;
	
	private float m_fadeIn = 0.5f;
	private string m_fps = string.Empty;

	private void OnGUI()
	{
		if (Time.unscaledTime <= m_startTime)
		{
			return;
		}
		// Example: with m_startTime 3 and m_fadeIn 0.5, alpha is 0.5 at 3.25 s and 1 from 3.5 s.
		float alpha = Mathf.Clamp01((Time.unscaledTime - m_startTime) / m_fadeIn);
		
		if (Application.isPlaying)
		{
			// The call that publishes a new value takes no sample, and m_count > 0 keeps the
			// average from dividing by zero.
			if (Time.unscaledTime > m_nextUpdate && m_count > 0)
			{
				m_nextUpdate = Time.unscaledTime + m_timeWindow;
				m_fps = Mathf.CeilToInt(Mathf.Clamp(m_fpsCounter / m_count, 0f, 60f)).ToString();
				m_fpsCounter = 0;
				m_count = 0;
			}
			else
			{
				m_fpsCounter += 1f / Time.unscaledDeltaTime;
				m_count++;
			}
		}
		else
		{
			m_fps = 60.ToString();
			alpha = 1f;
		}
		
		Rect rect;
		
		TextAnchor anchor = GUI.skin.label.alignment;
		int fontSize = GUI.skin.label.fontSize;
		// Example: on a 1920x1080 screen with m_scale 1, scale is 1080, which gives a 14.04 px
		// margin, a 230 x 81 px box and font size 51.
		float scale = Mathf.Min(Screen.width,  Screen.height) * m_scale;
		
		float w = 0.0065f * scale;
		float W = 2.0f * w;
		float width = 0.1065f * scale * 2f;
		float height = 0.075f * scale;
		GUI.skin.label.fontSize = Mathf.RoundToInt(0.5f * 0.75f * scale * 0.125f);
		
		switch (m_anchor)
		{
		case CornerAnchor.TopLeft:
			rect = new Rect(W, W, width, height);
			break;
			
		case CornerAnchor.TopRight:
			rect = new Rect(Screen.width - width - W, W, width, height);
			break;	
			
		case CornerAnchor.BottomLeft:
			rect = new Rect(W, Screen.height - height - W, width, height);
			break;
			
		case CornerAnchor.BottomRight:
		default:
			rect = new Rect(Screen.width - width - W, Screen.height - height - W, width, height);
			break;
		}
		
		if (m_background)
		{
			GUI.color = new Color(0f, 0f, 0f, 0.75f * alpha);
			GUI.Box(rect, string.Empty);
			GUI.color = new Color(1f, 1f, 1f, 1f * alpha);
		}
		else
		{
			GUI.color = new Color(0f, 0f, 0f, 0.75f * alpha);
		}
		
		GUI.skin.label.alignment = TextAnchor.MiddleCenter;
		GUI.Label(rect, "FPS: " + m_fps);
		
		// GUI.skin is shared by all OnGUI code, so the saved alignment and font size are restored
		// here.
		GUI.skin.label.alignment = anchor;
		GUI.skin.label.fontSize = fontSize;
		GUI.color = Color.white;
	}
}

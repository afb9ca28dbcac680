using UnityEngine;
using System;

public class FPSCounter : MonoBehaviour
{
    /// <summary>
    /// This hides or shows only the renderer. Counting and min/max tracking go on while the counter
    /// is hidden.
    /// </summary>
    public bool IsShowing
    {
        get
        {
            return m_renderer.enabled;
        }
        set
        {
            m_renderer.enabled = value;
        }
    }

    // the fps lower limit
    public int MinFPS;

    // track the minimum and maximum fps since the last reset
    public int MinSinceLastReset;
    public int MaxSinceLastReset;

    private TextMesh m_textMesh;
    private MeshRenderer m_renderer;

    private float m_timeUntilUpdate;
    private int m_updateCount;
    private int m_previousFPS;

    void Awake()
    {
        m_textMesh = GetComponent<TextMesh>();
        m_renderer = GetComponent<MeshRenderer>();
        // The first reading comes after one second, whatever UpdateRate is.
        m_timeUntilUpdate = 1.0f;

        // set a reasonable default for min fps
        if (MinFPS == 0)
        {
            MinFPS = 58;
        }
    }

    /// <summary>
    /// Zeroing both values makes the next reading seed the minimum and the maximum.
    /// </summary>
    public void Reset()
    {
        MinSinceLastReset = MaxSinceLastReset = 0;
    }

    void Update()
    {
        // track total frame updates over a time period
        m_updateCount++;
        m_timeUntilUpdate -= Time.deltaTime;

        // when the time period has expired, update the screen with the latest framerate
        if (m_timeUntilUpdate < 0.0f)
        {
            // UpdateRate is the number of readings per second, so 2 gives a 0.5 s period.
            float waitTime = 1.0f / Diagnostics.Get.UpdateRate;
            // The remainder is negative here, so the period really took waitTime minus the
            // remainder. With 31 frames and a remainder of -0.02: 31 / 0.52 = 59.6, which rounds
            // to 60.
            int fps = Mathf.RoundToInt((float)m_updateCount / (waitTime - m_timeUntilUpdate));

            // has the fps rate actually changed?
            if (fps != m_previousFPS)
            {
                // update the text mesh so only render it when shown
                if (IsShowing && m_textMesh != null)
                {
                    m_textMesh.text = string.Format("FPS: {0}", fps);
                    if (fps < MinFPS)
                    {
                        m_textMesh.color = Color.red;
                    }
                    else
                    {
                        m_textMesh.color = Color.green;
                    }
                }

                // log the minimum and maximum framerates for use in tracking performance
                MinSinceLastReset = MinSinceLastReset != 0 ? Math.Min(fps, MinSinceLastReset) : fps;
                MaxSinceLastReset = Math.Max(fps, MaxSinceLastReset);

                m_previousFPS = fps;
            }

            // reset for next update
            m_timeUntilUpdate = waitTime;
            m_updateCount = 0;
        }
    }
}

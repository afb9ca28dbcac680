using UnityEngine;

public static class GestureController
{
    private const float k_buttonPressDeltaTime = 0.25f;
    private const float k_nextFrameTime = 0.06f;
    /// <summary>
    /// The first press is refused until unscaled time reaches 0.25 s.
    /// </summary>
    private static float m_nextButtonPress = k_buttonPressDeltaTime;
    private static float m_nextFrameTimer = 0;
    private static bool m_inputIsEnabled = true;
    private static bool m_dragIsEnabled = true;
    private static bool m_waitingForScreens = false;
    #region Public

    public static void EnableInput(bool state)
    {
        m_inputIsEnabled = state;
    }

    public static void EnableDrag(bool state)
    {
        m_dragIsEnabled = state;
    }

    public static bool CanDrag
    {
        get { return m_dragIsEnabled; }
    }

    public static bool WaitingForScreens
    {
        get { return m_waitingForScreens; }
        set
        {
            // Only a true-to-false change starts the pause; 0.06 s is about 3.6 frames at 60 fps.
            if (m_waitingForScreens && !value)
            {  // Was true, now false
                // We are no longer waiting for a screen to appear, we will want to leave
                // input blocked for an extra frame to avoid the player accidentally pressing a button
                // on the screen that just appeared
                m_nextFrameTimer = Time.unscaledTime + k_nextFrameTime;
            }

            m_waitingForScreens = value;
        }
    }

    /// <summary>
    /// Returns true if the player can press a button.  Includes a delay before being able to press another button.
    /// </summary>
    public static bool CanPressButton(float delay = 0f, bool allowMultitouch = false)
    {
        // Unscaled time, so a zero timeScale does not freeze these timers.
        if (m_inputIsEnabled && !m_waitingForScreens && Time.unscaledTime >= m_nextFrameTimer)
        {
            if (Time.unscaledTime >= m_nextButtonPress || allowMultitouch)
            {
                // A successful check starts the cooldown. For example, at 10 s with delay 0.5 the
                // next press is allowed from 10.75 s. Multitouch skips the wait but still resets
                // it.
                m_nextButtonPress = Time.unscaledTime + k_buttonPressDeltaTime + delay;
                return true;
            }
        }

        return false;
    }

    #endregion
}

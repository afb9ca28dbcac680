/*
 * Shows a tooltip next to a given screen rectangle. RefreshContent unpacks the payload. SetData
 * places the arrow anchor on the rectangle's edge, mirrors the frame when flipped and tests the
 * frame against the screen edges. CheckLayout then runs at the end of the frame to slide the frame
 * back inside the padding. When the frame crosses an edge on the flip axis, AutoFlip inverts the
 * flip and reruns SetData, at most once per payload. Update closes the tooltip a set time after
 * the mouse button is released.
 */
using System.Collections;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UITooltipOverlay : ZalnoviaScreenBase
{
    [Tooltip("This forces the text to wrap if it exceeds this width. NOTE: This may break rich text!")]
    [SerializeField] protected float m_maxWidth = 300.0f;
    [SerializeField] protected Text m_title;
    [SerializeField] protected Text m_body;
    /// <summary>
    /// Vertical places the tip above or below the target and flips on y; Horizontal places it
    /// beside the target and flips on x.
    /// </summary>
    [SerializeField] protected ZalnoviaScrollRect.ScrollerType m_type = ZalnoviaScrollRect.ScrollerType.Vertical;
    [SerializeField] protected RectTransform m_tipAnchor;
    [SerializeField] protected RectTransform m_frame;
    /// <summary>
    /// Seconds the tooltip stays open after release, added to the payload's delay; zero or less
    /// disables the automatic close.
    /// </summary>
    [SerializeField] protected float m_duration = 0.5f;
    [SerializeField] protected float m_padding = 10.0f;

    /// <summary>
    /// The frame's anchored position and pivot as set up in the scene, captured in Awake. The
    /// layout code resets to these before applying flips and shifts.
    /// </summary>
    private Vector2 m_framePos = Vector2.zero;
    private Vector2 m_framePivot = new Vector2(0.5f, 1.0f);

    /// <summary>
    /// The time the close countdown is measured from, in unscaled seconds so that timeScale changes
    /// do not affect it.
    /// </summary>
    private float m_startTime;
    private bool m_countdown;

    private Canvas m_canvas = null;
    IEnumerator m_coroutine;

    /// <summary>
    /// Set once AutoFlip has run for the current payload, so the tooltip cannot flip back and
    /// forth; RefreshContent clears it.
    /// </summary>
    private bool m_autoFlipped = false;
    /// <summary>
    /// These payload values are kept so AutoFlip can rerun SetData with the flip inverted.
    /// </summary>
    private string m_bodyInput;
    private string m_titleInput;
    private bool m_flipInput;
    private Rect m_rtPosInput;
    private float m_delayInput;

    protected override void Awake()
    {
        // Read before any flip changes the frame's scale, pivot or position.
        if (m_frame != null)
        {
            m_framePos = new Vector2(m_frame.anchoredPosition.x, m_frame.anchoredPosition.y);
            m_framePivot = new Vector2(m_frame.pivot.x, m_frame.pivot.y);
        }

        base.Awake();
    }

    void Update()
    {
        if (IsOpen && m_duration > 0.0f)
        {
            if (!m_countdown)
            {
                // While the button is held, the start time keeps moving forward. The first frame
                // with the button up starts the countdown, and after that, holding it again no
                // longer delays closing.
                if (Input.GetMouseButton(0))
                {
                    m_startTime = Time.unscaledTime;
                }
                else
                {
                    m_countdown = true;
                }
            }

            // Example: a duration of 0.5 and a delay of 1 close the tooltip 1.5 seconds after the
            // start time stops moving.
            if (Time.unscaledTime > m_startTime + m_duration + m_delayInput)
            {
                Close();
            }
        }
    }

    public override void RefreshContent(object payload)
    {
        // The payload is expected as an object array of Rect, title, body, flip flag and delay, in
        // that order; anything else leaves the current content unchanged.
        if (payload != null && payload.GetType().IsArray)
        {
            object[] array = (object[])payload;
            if (array.Length >= 5)
            {
                m_rtPosInput = (Rect)array[0U];
                m_titleInput = (string)array[1U];
                m_bodyInput = (string)array[2U];
                m_flipInput = (bool)array[3U];
                m_delayInput = (float)array[4U];
                m_autoFlipped = false;
                SetData();
            }
        }

        base.RefreshContent(payload);
    }

    private void SetData()
    {
        Rect rtPos = m_rtPosInput;
        string title = m_titleInput;
        string body = m_bodyInput;
        bool flip = m_flipInput;
        Vector3 vector = Vector3.zero;
        // Example: a target rect at x 100, width 50, y 200, height 40 gives an anchor at (125,
        // 200) for an unflipped vertical tip and (125, 240) when flipped. Horizontal gives (150,
        // 220), or (100, 220) when flipped.
        switch (m_type)
        {
            case ZalnoviaScrollRect.ScrollerType.Vertical:
                vector.x = rtPos.x + rtPos.width * 0.5f;
                vector.y = rtPos.y + (!flip ? 0.0f : rtPos.height);
                break;
            case ZalnoviaScrollRect.ScrollerType.Horizontal:
                vector.x = rtPos.x + (!flip ? rtPos.width : 0.0f);
                vector.y = rtPos.y + rtPos.height * 0.5f;
                break;
        }

        if (m_title != null)
        {
            // Empty text disables its component instead of leaving a blank area.
            m_title.enabled = !string.IsNullOrEmpty(title);

            m_title.text = ApplyWrapping(title, m_maxWidth, m_title);
        }

        if (m_body != null)
        {
            m_body.enabled = !string.IsNullOrEmpty(body);

            m_body.text = ApplyWrapping(body, m_maxWidth, m_body);
        }

        if (m_tipAnchor != null)
            m_tipAnchor.position = vector;

        if (m_frame != null && m_tipAnchor != null)
        {
            switch (m_type)
            {
                case ZalnoviaScrollRect.ScrollerType.Vertical:
                    // A flip mirrors both frame and anchor with a negative scale and mirrors the
                    // pivot, so a pivot y of 1 becomes 0 and the frame grows from the anchor the
                    // other way. The position on the flip axis goes back to its original value.
                    m_frame.localScale = new Vector3(1f, (!flip) ? 1f : -1f, 1f);
                    m_tipAnchor.localScale = new Vector3(1f, (!flip) ? 1f : -1f, 1f);
                    m_frame.anchoredPosition = new Vector2(m_frame.anchoredPosition.x, m_framePos.y);
                    m_frame.pivot = new Vector2(m_frame.pivot.x, (!flip) ? m_framePivot.y : (1.0f - m_framePivot.y));
                    break;
                case ZalnoviaScrollRect.ScrollerType.Horizontal:
                    m_frame.localScale = new Vector3((!flip) ? 1f : -1f, 1f, 1f);
                    m_tipAnchor.localScale = new Vector3((!flip) ? 1f : -1f, 1f, 1f);
                    m_frame.anchoredPosition = new Vector2(m_framePos.x, m_frame.anchoredPosition.y);
                    m_frame.pivot = new Vector2((!flip) ? m_framePivot.x : (1.0f - m_framePivot.x), m_framePivot.y);
                    break;
            }

            // This is checked only before an auto flip; after one, the flipped layout is kept even
            // if it still crosses an edge.
            bool needsFlip = false;
            if (!m_autoFlipped)
            {
                float _ScreenWidth = (float)Screen.width;
                float _ScreenHeight = (float)Screen.height;
                // Here the screen is measured in raw pixels; CheckLayout instead scales the sizes
                // by the canvas.
                const float screenScale = 1.0f;

                Vector3[] vectors = new Vector3[4];
                float rightmost = float.MinValue;
                float leftmost = float.MaxValue;
                float topmost = float.MinValue;
                float bottommost = float.MaxValue;
                // The min and max x and y over the frame's four world corners give its bounds.
                m_frame.GetWorldCorners(vectors);

                for (int _Index = 0; _Index < vectors.Length; _Index++)
                {
                    float _X = vectors[_Index].x;
                    float _Y = vectors[_Index].y;

                    if (_X > rightmost)
                    {
                        rightmost = _X;
                    }
                    if (_X < leftmost)
                    {
                        leftmost = _X;
                    }
                    if (_Y > topmost)
                    {
                        topmost = _Y;
                    }
                    if (_Y < bottommost)
                    {
                        bottommost = _Y;
                    }
                }

                switch (m_type)
                {
                    case ZalnoviaScrollRect.ScrollerType.Vertical:
                        // Only the flip axis is tested here; overflow along the other axis is
                        // handled by sliding in CheckLayout.
                        if (bottommost < m_padding*screenScale)
                        {
                            needsFlip = true;
                        }
                        else if (topmost > (_ScreenHeight - m_padding*screenScale))
                        {
                            needsFlip = true;
                        }
                        break;
                    case ZalnoviaScrollRect.ScrollerType.Horizontal:
                        if (leftmost < m_padding*screenScale)
                        {
                            needsFlip = true;
                        }
                        else if (rightmost > (_ScreenWidth - m_padding*screenScale))
                        {
                            needsFlip = true;
                        }
                        break;
                }
            }
            if (needsFlip)
            {
                AutoFlip();
                // Returns early because the nested SetData has already scheduled the layout check
                // and reset the timer.
                return;
            }
            else
            {
                if (m_coroutine != null)
                {
                    // Stops any check still pending from an earlier call, so only the latest
                    // layout is measured.
                    StopCoroutine(m_coroutine);
                }

                m_coroutine = TriggerAtEndOfFrame(CheckLayout);
                StartCoroutine(m_coroutine);
            }
        }

        // Resets the close timer to now and lets Update hold it while the mouse button is down.
        m_countdown = false;
        m_startTime = Time.unscaledTime;
    }

    /// <summary>
    /// Uses the first canvas's scale to express screen size and padding in the same units as the
    /// frame's world corners. It resets the frame to its original position, slides it along the
    /// non-flip axis to stay inside the padding, and flips on the other axis if that is still
    /// needed.
    /// </summary>
    private void CheckLayout()
    {
        float _ScreenWidth = (float)Screen.width;
        float _ScreenHeight = (float)Screen.height;
        float screenScale = 1.0f;
        if (m_canvas == null)
        {
            if (Canvases.Length > 0)
            {
                m_canvas = Canvases[0];
            }
        }
        if (m_canvas != null)
        {
            RectTransform rt = m_canvas.GetComponent<RectTransform>();
            screenScale = rt.localScale.x;
            _ScreenWidth = rt.sizeDelta.x * screenScale;
            _ScreenHeight = rt.sizeDelta.y * screenScale;
        }

        m_frame.anchoredPosition = new Vector2(m_framePos.x, m_framePos.y);
        Vector3[] vectors = new Vector3[4];
        float rightmost = float.MinValue;
        float leftmost = float.MaxValue;
        float topmost = float.MinValue;
        float bottommost = float.MaxValue;
        m_frame.GetWorldCorners(vectors);

        for (int _Index = 0; _Index < vectors.Length; _Index++)
        {
            float _X = vectors[_Index].x;
            float _Y = vectors[_Index].y;

            if (_X > rightmost)
            {
                rightmost = _X;
            }
            if (_X < leftmost)
            {
                leftmost = _X;
            }
            if (_Y > topmost)
            {
                topmost = _Y;
            }
            if (_Y < bottommost)
            {
                bottommost = _Y;
            }
        }

        bool needsFlip = false;
        switch (m_type)
        {
            case ZalnoviaScrollRect.ScrollerType.Vertical:
                if (leftmost < m_padding*screenScale)
                {
                    // Example with scale 1 and padding 10: a left corner at -20 gives an anchored
                    // x of 20 + 10 = 30.
                    m_frame.anchoredPosition = new Vector2(-leftmost/screenScale + m_padding, m_framePos.y);
                }
                else if (rightmost > (_ScreenWidth - m_padding*screenScale))
                {
                    // Example: with a screen width of 1000, a right corner at 1030, scale 1 and
                    // padding 10, the anchored x becomes -30 - 10 = -40.
                    m_frame.anchoredPosition = new Vector2((_ScreenWidth - rightmost)/screenScale - m_padding,
                        m_framePos.y);
                }
                if (bottommost < m_padding*screenScale)
                {
                    needsFlip = true;
                }
                else if (topmost > (_ScreenHeight - m_padding*screenScale))
                {
                    needsFlip = true;
                }
                break;
            case ZalnoviaScrollRect.ScrollerType.Horizontal:
                if (bottommost < m_padding*screenScale)
                {
                    m_frame.anchoredPosition = new Vector2(m_framePos.x, -bottommost/screenScale + m_padding);
                }
                else if (topmost > (_ScreenHeight - m_padding*screenScale))
                {
                    m_frame.anchoredPosition = new Vector2(m_framePos.x,
                        (_ScreenHeight - topmost)/screenScale - m_padding);
                }
                if (leftmost < m_padding*screenScale)
                {
                    needsFlip = true;
                }
                else if (rightmost > (_ScreenWidth - m_padding*screenScale))
                {
                    needsFlip = true;
                }
                break;
        }

        // The guard stops the end-of-frame check from flipping again after an auto flip.
        if (needsFlip && !m_autoFlipped)
        {
            AutoFlip();
        }
    }

    /// <summary>
    /// Inverts the stored flip and rebuilds the tooltip from the stored inputs.
    /// </summary>
    private void AutoFlip()
    {
        m_flipInput = !m_flipInput;
        m_autoFlipped = true;
        SetData();
    }

    private IEnumerator TriggerAtEndOfFrame(Action callback)
    {
        // Waiting for the end of the frame means the frame's corners are read after this frame's
        // layout has run with the new text.
        yield return new WaitForEndOfFrame();

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Rewraps text with explicit newlines wherever the Text component would wrap it at maxWidth.
    /// Empty text, a non-positive width, or text that already contains a newline is returned
    /// unchanged.
    /// </summary>
    private static string ApplyWrapping(string str, float maxWidth, Text textComponent)
    {
        if (!string.IsNullOrEmpty(str) && maxWidth > 0 && !str.Contains("\n"))
        {
            TextGenerator tg = new TextGenerator();
            // The height is unbounded, so only the width decides where lines break.
            Vector2 extents = new Vector2(maxWidth, Single.MaxValue);
            tg.Populate(str, textComponent.GetGenerationSettings(extents));

            if (tg.lineCount > 1)
            {
                var lines = tg.GetLinesArray();

                StringBuilder sb = new StringBuilder();
                int startCharIdx = 0;
                for (int i = 1; i < tg.lineCount; i++)
                {
                    int endCharIdx = lines[i].startCharIdx;
                    int visibleOffset = endCharIdx - startCharIdx;

                    // A space at a break is dropped; for example, "hello world" breaking before
                    // index 6 gives "hello", then "\n", then "world".
                    if (str[endCharIdx - 1] == ' ')
                        visibleOffset -= 1;

                    sb.Append(str.Substring(startCharIdx, visibleOffset));
                    if (i < tg.lineCount)
                        sb.Append("\n");
                    startCharIdx = endCharIdx;
                }
                // The last line is appended as it is after the loop.
                sb.Append(str.Substring(startCharIdx, str.Length - startCharIdx));
                str = sb.ToString();
            }
        }

        return str;
    }
}

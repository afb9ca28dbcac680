using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary> 
/// UI Text which animates appearing - a "typewriter" text effect
/// </summary>
public class UIAnimatedText : MonoBehaviour
{
    /// <summary> Cached standard text component on this gameobject</summary>
    private ZalnoviaText m_text;

    /// <summary> Cached text mesh pro text component on this gameobject</summary>
    private ZalnoviaTextPro m_textPro;

    /// <summary> Text to show once animation is complete</summary>
    private string m_fullText;

    /// <summary> Seconds between each letter showing</summary>
    [SerializeField] public float m_secondsPerLetter = 0.05f;

    /// <summary> Seconds to wait before animating the text</summary>
    [SerializeField] public float m_delay = 0.5f;

    /// <summary> If actively animating currently</summary>
    private bool m_isAnimating;

    /// <summary> If actively animating currently</summary>
    public bool IsAnimating {
        get {
            return m_isAnimating;
        }
    }

    private void Awake() {
        if (m_text == null) {
            m_text = GetComponent<ZalnoviaText>();
        }

        if (m_textPro == null) {
            m_textPro = GetComponent<ZalnoviaTextPro>();
        }
    }

    /// <summary>
    /// Disabling stops the animation and clears the text, so re-enabling shows nothing until
    /// Display is called again.
    /// </summary>
    private void OnDisable() {
        StopAllCoroutines();
        SetText(string.Empty);
        m_isAnimating = false;
    }

    /// <summary> Animate the full text</summary>
    public void Display(string text) {
        m_fullText = text;
        StartCoroutine(animate());
    }

    /// <summary> Skip to displaying the text</summary>
    public void Skip() {
        StopAllCoroutines();
        // Jumps straight to the full text and stops the reveal.
        SetText(m_fullText);
        m_isAnimating = false;
    }

    /// <summary> Sets the text to be displayed in the UI text component</summary>
    private void SetText(string text) {
        if (m_text != null) {
            m_text.text = text;
        }

        if (m_textPro != null) {
            m_textPro.text = text;
        }
    }

    /// <summary> Coroutine animation sequence</summary>
    private IEnumerator animate() {
        m_isAnimating = true;

        SetText(string.Empty);
        // Realtime waits ignore Time.timeScale, so the effect still runs while the game is paused.
        yield return new WaitForSecondsRealtime(m_delay);

        float t = 0;
        for (int i = 0; i < m_fullText.Length; i++) {
            // skip over any xml brackets but add them to the displayed text
            while (i < m_fullText.Length && m_fullText[i] == '<') {
                while (i < m_fullText.Length && m_fullText[i] != '>') {
                    i += 1;
                }
                i += 1;
            }

            // exit if we reached the end of the text after being capable of setting something with format tags
            if (i >= m_fullText.Length) {
                // Text ending in tags leaves the loop early; the full text is set after it.
                break;
            }

            string before = m_fullText.Substring(0, i);
            string after = m_fullText.Substring(i, m_fullText.Length - i);
            // Closing the style tags keeps bold, italic, underline or colour from the visible part
            // out of the hidden remainder.
            before += "</b></i></u></color>";

            // The remainder may close tags that were opened in the visible part, so matching
            // openers are put back in front of it.
            after = FixClosedTags(after);

            // The remainder is drawn fully transparent, so it still takes up space and the visible
            // letters do not reflow as they appear.
            SetText(string.Format(
                "{0}" + "<color=#ffffff00>{1}</color>",
                before,
                after
            ));

            t = 0f;
            // Waits at least m_secondsPerLetter of unscaled time and at least one frame per
            // letter.
            while (t < m_secondsPerLetter) {
                yield return new WaitForEndOfFrame();
                t += Time.unscaledDeltaTime;
            }
        }

        SetText(m_fullText);
        m_isAnimating = false;
    }

    /// <summary> Prepends an opening tag for each closing tag that has no matching opening tag</summary>
    private string FixClosedTags(string text) {
        // Only plain tags such as </b> match. A tag found again adds nothing more, because the
        // counts are re-read from the already updated text. For example, "a</b>" becomes
        // "<b>a</b>".
        Regex reg = new Regex(@"</([a-zA-Z]+)>");
        MatchCollection col = reg.Matches(text);
        for (int i = 0; i < col.Count; i++) {
            string match = col[i].Groups[1].Value;
            int closeCount = new Regex("</" + match + ">").Matches(text).Count;
            int openCount = new Regex("<" + match + ">").Matches(text).Count;
            for (int j = openCount; j < closeCount; j++) {
                if (match == "color") {
                    text = string.Format("<{0}=#ffffff00>{1}", match, text);
                }
                else {
                    text = string.Format("<{0}>{1}", match, text);
                }
            }
        }

        return text;
    }
}

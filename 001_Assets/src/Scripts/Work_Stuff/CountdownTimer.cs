/*
 * Writes the time left until TargetDate, or the time since it, into a sibling text component. It
 * does this once per real-time second while enabled, and at once whenever TargetDate is set to a
 * different value.
 */
using System;
using System.Collections;
using UnityEngine;

public class CountdownTimer : MonoBehaviour
{
    ZalnoviaText        text;
    ZalnoviaTextPro     textPro;

    [Multiline]
    [SerializeField]
    string format = "STARTS IN \n\r {0} DAYS \n\r {1}:{2:D2}:{3:D2}";

    [Multiline]
    [SerializeField]
    string afterFormat = "FINISHED \n\r {0} DAYS \n\r {1}:{2:D2}:{3:D2} AGO";

    [SerializeField]
    private bool m_showAfter = false;

    float lastUpdate;

    DateTime m_dateTime = DateTime.Now;
    public DateTime TargetDate
    {
        get { return m_dateTime; }
        set
        {
            if (value != m_dateTime)
            {
                m_dateTime = value;
                refreshText();
            }
        }
    }

    void OnEnable()
    {
        StartCoroutine(EverySecond());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator EverySecond()
    {
        while (true)
        {
            refreshText();
            yield return new WaitForSecondsRealtime(1.0f);
        }
    }

    private void refreshText()
    {
        // Components are looked up lazily on the first refresh, which the TargetDate setter can
        // trigger as well as the coroutine.
        if (text == null && textPro == null)
        {
            text    = GetComponent<ZalnoviaText>();
            textPro = GetComponent<ZalnoviaTextPro>();
        }

        TimeSpan time = TargetDate - DateTime.Now;

        string result = string.Empty;

        if (time.TotalMilliseconds > 0)
        {
            // D2 pads minutes and seconds: 1 day 2 h 5 min 9 s ahead gives "1 DAYS" and "2:05:09".
            result = string.Format(format, time.Days, time.Hours, time.Minutes, time.Seconds);
        }
        else if (m_showAfter)
        {
            // The components of a negative TimeSpan are negative, hence Math.Abs: 1 day 2 h ago
            // reads as 1 DAYS 2:00:00 AGO.
            result = string.Format(afterFormat, Math.Abs(time.Days), Math.Abs(time.Hours), Math.Abs(time.Minutes), Math.Abs(time.Seconds));
        }
        else
        {
            // Without m_showAfter, a passed date is shown as zero time left in the normal format.
            result = string.Format(format, 0, 0, 0, 0);
        }

        if (text    != null) text.text       = result;
        if (textPro != null) textPro.text    = result;
    }
}

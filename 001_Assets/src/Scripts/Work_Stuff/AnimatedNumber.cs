/*
 * Shows an integer that counts from m_startValue to m_endValue on a sibling text component. Either
 * an Animator writing m_lerp or the coroutine started by Animate drives the count. Update rewrites
 * the text from m_lerp every frame, so both paths show the same value, and the coroutine also
 * writes the text directly between frames.
 */
using UnityEngine;

public class AnimatedNumber : MonoBehaviour
{
    public int m_startValue;
    public int m_endValue;

    [Tooltip("Use this slider to update the value using an Animator")]
    [Range(0.0f, 1.0f)][SerializeField]
    private float m_lerp;

    public float LerpValue { get { return m_lerp; } set { m_lerp = value; } }

    public string m_format = "{0}";

    private ZalnoviaText    m_label;
    private ZalnoviaTextPro m_labelPro;

    private void Awake()    { m_label = GetComponent<ZalnoviaText>(); m_labelPro = GetComponent<ZalnoviaTextPro>(); UpdateText(string.Empty); }

    private void OnDisable() { this.StopAllCoroutines(); }

    public void Animate(float delay, float duration)
    {
        StopAllCoroutines();
        StartCoroutine(doCountdown(delay, duration));
    }

    private System.Collections.IEnumerator doCountdown(float m_delay, float m_duration)
    {
        int value = m_startValue;
        UpdateText(value);

        yield return new WaitForSecondsRealtime(m_delay);

        m_lerp = 0;    //Start lerp at start

        //Loop until we have reached the total
        while (value != m_endValue)
        {
            m_lerp += Time.unscaledDeltaTime / m_duration;    //Increment lerp number using amount of time needed 
            // Mathf.Lerp clamps m_lerp to 0..1 and the cast truncates: with start 0, end 100 and
            // m_lerp 0.456 the value is 45. Once m_lerp reaches 1 the value equals m_endValue and
            // the loop ends.
            value = (int)Mathf.Lerp(m_startValue, m_endValue, m_lerp);  //Lerp to get new value based on time

            UpdateText(value);

            yield return new WaitForEndOfFrame();
        }
    }

    void Update()
    {
        int value = (int)Mathf.Lerp(m_startValue, m_endValue, m_lerp);
        UpdateText(value);
    }

    private void UpdateText(int value) { UpdateText(string.Format(m_format, value)); }

    private void UpdateText(string text)
    {
        if (m_label != null)    m_label.text = text;
        if (m_labelPro != null) m_labelPro.text = text;
    }
}

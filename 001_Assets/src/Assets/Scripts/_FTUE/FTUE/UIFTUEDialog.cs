/*
 * Steps through a list of localisation keys one line at a time and plays each line through
 * UIAnimatedText, with the two local drivers' tag names substituted in. Show filters the keys and
 * starts the sequence, and taps arrive through Next or NextText. AdvanceText moves the shared
 * index and fires m_OnFinished when the last line starts. Update reveals the tap prompt whenever
 * no text is animating and, once the index has passed the end, fires m_OnFinishedShowing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using SearchableEnum = RoboRyanTron.SearchableEnum.SearchableEnumAttribute;

/// <summary>
/// Manages FTUE dialog boxes, e.g. textboxes that the driver/engineer says.
/// 
/// It uses text keys for localisation and for populating an array of dialog for the current session. This array is then iterated through linearly by this class.
/// 
/// The "final" event may fire twice if the UserHasActionToPerform is true. Ensure that FTUESequence is resilient to this.
/// </summary>
public class UIFTUEDialog : MonoBehaviour
{
    [SerializeField]
    private ZalnoviaAnimatedUI m_animator;

    [SerializeField]
    private UIAnimatedText m_animatedText;

    [SerializeField]
    private GameObject m_tapToContinue;

    [SerializeField]
    private GameObject m_interactionBlocker;

    public bool UserHasActionToPerform
    {
        get { return m_userHasActionToPerform; }
        set { m_userHasActionToPerform = value; }
    }

    [SerializeField]
    private bool m_userHasActionToPerform;

    [SearchableEnum]
    [SerializeField]
    private LocalisationKeysClass[] m_text;

    public LocalisationKeysClass[] Texts
    {
        get { return m_text; }
        set { m_text = value; }
    }

    public int CurrentIndex
    {
        get { return m_index; }
    }

    [SerializeField]
    public UnityEvent m_OnFinished;
    
    [SerializeField]
    public UnityEvent m_OnFinishedShowing;

    private int m_index;
    /// <summary>
    /// Show resets this flag; it stops Update from firing m_OnFinishedShowing more than once per
    /// sequence.
    /// </summary>
    private bool m_didFireFinalEvent;

    public void Show()
    {
        // Keys set to None are dropped, and m_text is replaced by the filtered array, so later
        // calls index only real lines.
        var list = new List<LocalisationKeysClass>();
        foreach (var text in m_text)
        {
            if (text.Value == LocalisationKeys.None) continue;
            list.Add(text);
        }
        m_didFireFinalEvent = false;
        m_tapToContinue.SetActive(false);
        m_animator.SetBool("Visible", list.Count > 0);
        if (list.Count > 0)
        {
            m_index = 0;
            m_text = list.ToArray();
            AdvanceText();
        }
        else
        {
            // When there is nothing to show, both events fire at once so that listeners still get
            // their signal.
            m_OnFinished?.Invoke();
            m_OnFinishedShowing?.Invoke();
        }
    }

    public void Hide()
    {
        m_animatedText.Skip();
        m_animator.SetBool("Visible", false);
    }

    public void Next()
    {
        if (!enabled || m_text.Length == 0)
        {
            return;
        }

        // Order matters here. A tap first completes a line that is still animating, then shows the
        // next line. Only after the last line, and only when no user action is pending, does it
        // move the FTUE sequence on.
        if (m_animatedText.IsAnimating)
        {
            m_animatedText.Skip();
        }
        else if (m_index < m_text.Length)
        {
            AdvanceText();
        }
        else if (m_index == m_text.Length && m_userHasActionToPerform == false)
        {
            Game.FTUE.Next();
        }
    }

    /// <summary>
    /// Works like Next but skips the enabled check and never calls Game.FTUE.Next, so it can only
    /// move through the lines.
    /// </summary>
    public void NextText()
    {
        if (m_animatedText.IsAnimating)
        {
            m_animatedText.Skip();
        }
        else if (m_index < m_text.Length)
        {
            AdvanceText();
        }
    }

    private string GetDriverName(int driverIndex)
    {
        // Returns an empty string when there is no race, no car list or no car at that index, so
        // dialog shown outside a race still localises.
        var car = Game.Race == null || Game.Race.Cars == null ? null : Game.Race.Cars.GetLocalPlayerCar(driverIndex);
        return car != null ? car.DriverTagName : string.Empty;
    }

    private void Update()
    {
        // The prompt appears whenever the current line has finished animating and no user action
        // is expected; AdvanceText hides it again for each new line.
        if (!m_tapToContinue.activeInHierarchy)
        {
            bool showTapToContinue = m_userHasActionToPerform == false && m_animatedText.IsAnimating == false;
            if (showTapToContinue)
            {
                m_tapToContinue.SetActive(true);
                m_animator.SetTrigger("BlinkTapToContinue");
            }
        }

        if (m_didFireFinalEvent == false && m_animatedText.IsAnimating == false && m_index >= m_text.Length)
        {
            m_didFireFinalEvent = true;
            m_OnFinishedShowing?.Invoke();
        }
    }

    private void AdvanceText()
    {
        if (m_index >= m_text.Length)
        {
            return;
        }

        if (m_text.Length > 0)
        {
            var current = ZalnoviaText.Localise(m_text[m_index].Value, GetDriverName(0), GetDriverName(1));

            // Hide the tap to continue button.
            m_tapToContinue.SetActive(false);

            // Update the text, and animate.
            m_animatedText.Display(current);
        }

        // After this increment m_index counts the lines already shown, so m_index == m_text.Length
        // means the last line is now on screen.
        m_index++;
        bool showInteractionBlockerForFinalAction = m_index == m_text.Length && m_userHasActionToPerform;
        if (showInteractionBlockerForFinalAction && m_interactionBlocker != null)
        {
            m_interactionBlocker.SetActive(false);
        }

        if (m_index == m_text.Length)
        {
            // End of collection.
            m_OnFinished?.Invoke();
        }
    }
}

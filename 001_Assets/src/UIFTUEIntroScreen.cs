/*
 * Intro screen for the first-time flow: it hides the skip button on entry, opens the terms page in
 * the browser and advances the flow when terms are accepted.
 */
using UnityEngine;

using ZalnoviaUI;

public class UIFTUEIntroScreen : ZalnoviaScreenBase
{
    [Header("FTUE Intro Screen")]
    [SerializeField] private GameObject m_skipButton;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        m_skipButton.SetActive(false);
    }
    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();
    }
    public void ShowTerms()
    {      
        Application.OpenURL("http://www.studio.example/terms-of-service/");
    }

    public void AcceptTerms()
    {
        Game.FTUE.Next();
    }

    public void SkipFTUE()
    {
    }
}

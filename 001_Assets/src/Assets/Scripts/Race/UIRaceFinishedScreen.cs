/*
 * Shown after a race: it builds one team row per team from a template, counts down and then goes
 * to the winnings screen. Update lowers the timer each frame, shows the seconds rounded up and
 * moves on once it hits zero. The rows are destroyed after the screen has transitioned out.
 */
using Zalnovia;
using UnityEngine;

public class UIRaceFinishedScreen : ZalnoviaScreenBase 
{
    [Header("Race Finished Screen")]
    [SerializeField] ZalnoviaTextPro m_countdownText = null;
    [SerializeField] Transform m_teamsParent = null;
    [SerializeField] UITeamScrollerItem m_teamItemPrefab = null;

    /// <summary>
    /// A positive value means the countdown is running; it is set to 0 after firing so the screen
    /// moves on only once.
    /// </summary>
    private float m_timer = 0.0f;
    [SerializeField] float m_timeBeforeMovingOnToNextScreen = 3.0f;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        CreateTeamItems();
        m_timer = m_timeBeforeMovingOnToNextScreen;
    }

    public override void OnHasTransitionedOut()
    {
        base.OnHasTransitionedOut();
        DestroyTeamItems();
    }

    void Update()
    {
        if (m_timer > 0.0f)
        {
            m_timer -= UnityEngine.Time.deltaTime;
            if (m_timer <= 0.0f)
            {
                m_timer = 0.0f;
                ContinueToNextScreen();
            }
            // Rounded up, so 2.3 s shows "3"; the frame that fires shows "0".
            m_countdownText.text = Mathf.CeilToInt(m_timer).ToString("N0");
        }
    }

    void CreateTeamItems()
    {
        int numberOfTeams = Game.Race.Cars.NumTeams;
        // The template stays inactive; only the copies are activated.
        m_teamItemPrefab.gameObject.SetActive(false);

        DestroyTeamItems();

        for (int i = 0; i < numberOfTeams; ++i)
        {
            var item = Instantiate(m_teamItemPrefab, m_teamsParent);
            // Team positions are zero-based, from 0 up to NumTeams - 1.
            item.Position = i;
            item.gameObject.SetActive(true);
        }
    }

    void DestroyTeamItems()
    {
        // DestroyImmediate removes each child right away so childCount drops on every pass;
        // Unity's deferred Destroy would leave the count unchanged and the loop would never end.
        while(m_teamsParent.childCount > 0)
        {
            DestroyImmediate(m_teamsParent.GetChild(0).gameObject);
        }
    }

    void ContinueToNextScreen()
    {
        ZalnoviaScreenManager.GoToScreen(ScreenNames.RaceWinningsScreen);
    }
}

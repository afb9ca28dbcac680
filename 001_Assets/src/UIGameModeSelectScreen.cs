/*
 * Game mode menu: local match and duel both set the matchmaking local flag and open the series
 * screen, and tournament only logs a warning. Race weekend opens its screen or its rules popup,
 * and does nothing unless a weekend exists and has started.
 */
using ZalnoviaUI;
using UnityEngine;

public class UIGameModeSelectScreen : ZalnoviaScreenBase
{
    [SerializeField] private GameObject m_debugLocalMatchMode;

    protected override void Awake()
    {
        base.Awake();
        // The debug local-match object is destroyed on every Awake, so it is never shown.
        Destroy(m_debugLocalMatchMode);
    }

    public void SelectGameMode_LocalMatch()
    {
        Game.MatchMaking.LocalMatch = true;

        ZalnoviaScreenManager.GoToScreen(ScreenNames.SeriesScreen);
    }

    public void SelectGameMode_Duel()
    {
        Game.MatchMaking.LocalMatch = false;

        ZalnoviaScreenManager.GoToScreen(ScreenNames.SeriesScreen);
    }

    public void SelectGameMode_Tournament()
    {
        Debug.LogWarning("SelectGameMode_Tournament");
    }

    public void SelectGameMode_RaceWeekend()
    {
        // A player who has not entered this weekend before sees the rules popup first, based on
        // the saved flag.
        if(Game.RaceWeekend != null && Game.RaceWeekend.IsStarted)
        {
            if(Save.Current.m_didEnterRaceWeekend)
            {
                ZalnoviaScreenManager.GoToScreen(ScreenNames.RaceWeekendScreen);
            }
            else
            {
                ZalnoviaScreenManager.OpenPopup(PopupNames.RaceWeekendRulesPopup);
            }
        }
    }
}

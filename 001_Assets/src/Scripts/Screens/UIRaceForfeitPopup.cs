/*
 * Confirms forfeiting the current race. On transition in, it shows the trophies the current series
 * takes on a loss and its coin wager. ForfeitRace sends the forfeit command, closes the popup and
 * goes to the race winnings screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIRaceForfeitPopup : ZalnoviaScreenBase
{
    [SerializeField] Leaderboard m_leaderboard;
    [SerializeField] ZalnoviaTextPro m_losesFlags;
    [SerializeField] ZalnoviaTextPro m_losesCoins;

    //-----------------------------------------------------------------------------------------

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        
        Series series = Game.SeriesList.CurrentSeries;

        int flags = 0;
        int coins = 0;
        // With no current series, both values stay 0.
        if (series != null)
        {
            flags = series.m_trophiesLostOnLoss;
            coins = series.m_wager;
        }

        // Trophies are shown negated, so a loss of 1200 reads "-1,200" under a culture that uses
        // comma separators.
        m_losesFlags.text = (-flags).ToString("N0");
        m_losesCoins.text = coins.ToString("N0");
    }

    public void ForfeitRace()
    {
        Game.Race.CmdForfeitRace();
        Close();
        ZalnoviaScreenManager.GoToScreen(ScreenNames.RaceWinningsScreen);
    }
}

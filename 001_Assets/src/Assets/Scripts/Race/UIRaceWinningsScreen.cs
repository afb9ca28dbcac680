using UnityEngine;

/// <summary>
/// After a race (finished or forfeited): the result and the player's drivers' places, then the race round-up from the
/// server (new crates, boosts) through the matchmaking manager; the coins won count in the league. Continue goes home, where
/// the match is ended.
/// </summary>
public class UIRaceWinningsScreen : ZalnoviaScreenBase
{
    [Header("Race Winnings Screen")]
    [SerializeField] private ZalnoviaText m_resultLabel = null;
    [SerializeField] private ZalnoviaText m_driver1Position = null;
    [SerializeField] private ZalnoviaText m_driver2Position = null;
    [SerializeField] private ZalnoviaText m_newCratesLabel = null;
    [SerializeField] private GameObject m_continueButton = null;
    [SerializeField] private Leaderboard m_leaderboard = null;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        m_continueButton.SetActive(false);
        m_newCratesLabel.text = string.Empty;

        if (Game.Race != null)
        {
            m_resultLabel.text = Game.Race.RaceResult == RaceResult.PlayerWon ? "YOU WON" : "YOU LOST";
            m_driver1Position.text = Game.Race.Cars.GetLocalPlayerCar(0).RaceRankString;
            m_driver2Position.text = Game.Race.Cars.GetLocalPlayerCar(1).RaceRankString;
            ApplyToLeague(Game.Race.RaceResult == RaceResult.PlayerWon);
        }

        Game.MatchMaking.GetWinnings(OnWinningsReceived);
    }

    private void OnWinningsReceived(CrateRecord[] newCrates)
    {
        m_newCratesLabel.text = newCrates.Length.ToString("N0");
        m_continueButton.SetActive(true);
    }

    // The league's score is the coins won: the winner takes both entry fees
    private void ApplyToLeague(bool won)
    {
        Series series = Game.SeriesList.CurrentSeries;
        if (series != null)
        {
            m_leaderboard.ApplyPlayerWinnings(won ? series.m_wager * 2 : 0, won ? series.m_trophiesGainedOnWin : -series.m_trophiesLostOnLoss, Game.SeriesList.CurrentSeriesIndex);
        }
    }

    public void ClickContinue()
    {
        GoToScreen(Game.FTUE.IsFTUEInProgress ? ScreenNames.HomeScreen : ScreenNames.LeaderboardPositionUpdatedScreen);
    }
}

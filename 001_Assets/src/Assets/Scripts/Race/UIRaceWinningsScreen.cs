using UnityEngine;

/// <summary>
/// After a race (finished or forfeited): the result and the player's drivers' places, then the race round-up from the
/// server (new crates, boosts) through the matchmaking manager. Continue goes home, where the match is ended.
/// </summary>
public class UIRaceWinningsScreen : ZalnoviaScreenBase
{
    [Header("Race Winnings Screen")]
    [SerializeField] private ZalnoviaText m_resultLabel = null;
    [SerializeField] private ZalnoviaText m_driver1Position = null;
    [SerializeField] private ZalnoviaText m_driver2Position = null;
    [SerializeField] private ZalnoviaText m_newCratesLabel = null;
    [SerializeField] private GameObject m_continueButton = null;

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
        }

        Game.MatchMaking.GetWinnings(OnWinningsReceived);
    }

    private void OnWinningsReceived(CrateRecord[] newCrates)
    {
        m_newCratesLabel.text = newCrates.Length.ToString("N0");
        m_continueButton.SetActive(true);
    }

    public void ClickContinue()
    {
        GoToScreen(ScreenNames.HomeScreen);
    }
}

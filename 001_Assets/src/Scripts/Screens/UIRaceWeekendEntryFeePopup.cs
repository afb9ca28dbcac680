/*
 * Shows the entry fee and winnings for the next race in the current race weekend round, together
 * with that race's track flag and Grand Prix name. Confirm checks the player's soft currency
 * against the per-race price. If there is enough, it marks the series as a race weekend and goes
 * to matchmaking; otherwise it opens the not-enough-currency popup for soft currency.
 */
using UnityEngine;

public class UIRaceWeekendEntryFeePopup : ZalnoviaPopupBase<UIRaceWeekendEntryFeePopup.Data>
{
    [UnityEngine.Header("Race Weekend Entry Fee Popup")]
    [SerializeField] ZalnoviaText m_title;

    [UnityEngine.Header("Track")]
    [SerializeField] ZalnoviaImage m_trackFlag;
    [SerializeField] ZalnoviaText m_trackCountryName;

    [UnityEngine.Header("Wager")]
    [SerializeField] ZalnoviaText m_entryFee;
    [SerializeField] ZalnoviaText m_winnings;

    //---------------------------------------------------------------------
    // Publics
    //---------------------------------------------------------------------

    public class Data : ZalnoviaPopupData
    {
        public Data() : base(LocalisationKeys.None, LocalisationKeys.None)
        {

        }
    }

    //---------------------------------------------------------------------
    // Overrides
    //---------------------------------------------------------------------

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        RaceWeekendData.Round round = Game.RaceWeekend.CurrentRoundData;
        RaceWeekendData.Difficulty difficulty = Game.RaceWeekend.PlayerSelectedDifficulty;

        int numberOfRaces = round.NumberOfRaces;
        // The saved count of races already run in this round is used as a zero-based index into
        // round.Races, so it must be lower than the number of races.
        int racesInRoundSaved = EllaRiaManager<Save>.Current.m_raceWeekendRacesInRound;

        F1TrackData track = round.Races[racesInRoundSaved].Track;

        // The title shows a 1-based race number. With 0 races saved in a round of 3, the arguments
        // are 1 and 3.
        m_title.text = Game.Localise(LocalisationKeys.RACE_WEEKEND_PLAY_RACE, racesInRoundSaved + 1, numberOfRaces);
        m_entryFee.text = difficulty.PricePerRace.ToString("N0");
        m_winnings.text = difficulty.WinningPerRace.ToString("N0");
        m_trackFlag.sprite = track.CountryFlag;
        m_trackCountryName.text = track.GrandPrixName;
    }

    //---------------------------------------------------------------------
    // Privates / Protected
    //---------------------------------------------------------------------

    public void Confirm()
    {
        int price = Game.RaceWeekend.PlayerSelectedDifficulty.PricePerRace;
        // The price is only compared here; this popup does not deduct any currency.
        if (EllaRiaManager<Save>.Current.SoftCurrency >= price)
        {
            Close();
            
            // The series is flagged as a race weekend before matchmaking opens.
            Game.SeriesList.SetAsRaceWeekend();
            
            ZalnoviaScreenManager.GoToScreen(ScreenNames.MatchmakingScreen);
        }
        else
        {
            // show not enough currency popup
            ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, new UINotEnoughCurrencyPopup.Data(false));
        }
    }
}

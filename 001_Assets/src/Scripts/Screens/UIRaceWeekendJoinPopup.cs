/*
 * Offers entry into a race weekend at the difficulty passed in Data. It shows the difficulty name,
 * entry fee, qualifying rounds and a countdown to the end of the current round. Confirm checks
 * soft currency against the entry fee. If there is enough, it saves the entry and the difficulty's
 * index and opens the join confirmation popup; otherwise it opens the not-enough-currency popup.
 */
using UnityEngine;

public class UIRaceWeekendJoinPopup : ZalnoviaPopupBase<UIRaceWeekendJoinPopup.Data>
{
    [UnityEngine.Header("Race Weekend Join Popup")]
    [SerializeField] ZalnoviaText m_title;
    [SerializeField] ZalnoviaText m_entryFee;
    [SerializeField] CountdownTimer m_roundEndTimer;
    [SerializeField] UIRaceWeekendQualifyingRounds m_qualifyingRounds;

    //---------------------------------------------------------------------
    // Publics
    //---------------------------------------------------------------------

    public class Data : ZalnoviaPopupData
    {
        public Data(RaceWeekendData.Difficulty difficulty) : base(LocalisationKeys.None, LocalisationKeys.None)
        {
            Difficulty = difficulty;
        }

        /// <summary>
        /// Set only through the constructor from outside the class; Confirm later looks this
        /// instance up in Game.RaceWeekend.Difficulties.
        /// </summary>
        public RaceWeekendData.Difficulty Difficulty { get; protected set; }
    }

    //---------------------------------------------------------------------
    // Overrides
    //---------------------------------------------------------------------

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        RaceWeekendData.Difficulty difficulty = data.Difficulty;

        m_title.text = Game.Localise(difficulty.Name.Value);
        m_entryFee.text = difficulty.EntryFee.ToString("N0");
        m_qualifyingRounds.Show(Game.RaceWeekend);
        // The countdown runs to the end date of the current round.
        m_roundEndTimer.TargetDate = Game.RaceWeekend.CurrentRoundData.EndDate;
    }

    //---------------------------------------------------------------------
    // Privates / Protected
    //---------------------------------------------------------------------

    public void Confirm()
    {
        if (EllaRiaManager<Save>.Current.SoftCurrency >= m_data.Difficulty.EntryFee)
        {
            // find the index of the difficulty inside the array
            int index = -1;
            // Compares with ==, and index stays -1 if no entry in Difficulties matches the stored
            // difficulty.
            for (int i = 0; i < Game.RaceWeekend.Difficulties.Length; i++)
            {
                if (Game.RaceWeekend.Difficulties[i] == m_data.Difficulty)
                {
                    index = i;
                    break;
                }
            }

            // The save records that the weekend was entered, along with the index of the chosen
            // difficulty.
            EllaRiaManager<Save>.Current.m_didEnterRaceWeekend = true;
            EllaRiaManager<Save>.Current.m_raceWeekendDifficulty = index;
            
            Close();
            
            // The confirmation popup is opened with no data and reads the weekend name itself.
            ZalnoviaScreenManager.OpenPopup(PopupNames.RaceWeekendJoinConfirmPopup);
        }
        else
        {
            // not enough currency
            ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, new UINotEnoughCurrencyPopup.Data(false));
        }
    }
}

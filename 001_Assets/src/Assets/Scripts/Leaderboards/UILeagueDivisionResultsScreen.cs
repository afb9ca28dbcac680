/*
 * Shows the result of an ended division. From the player's final position it decides promotion,
 * relegation or neither, snaps the divisions list to the resulting division and shows the matching
 * panel with that division's localised name. Continue completes the leaderboard and returns home.
 */
using UnityEngine;
using Zalnovia;

public class UILeagueDivisionResultsScreen : ZalnoviaScreenBase 
{
	[Header("Division Results Screen")]
	[SerializeField]
    Leaderboard m_leaderboard = null;
	[SerializeField]
    ZalnoviaScrollRect m_divisionsScrollRect = null;

	[Header("Outcomes")]
	[SerializeField]
    GameObject m_promotion = null;
	[SerializeField]
    ZalnoviaText m_promotionLabel = null;
	[SerializeField]
    GameObject m_relegation = null;
	[SerializeField]
    ZalnoviaText m_relegationLabel = null;
	[SerializeField]
    GameObject m_missedpromotion = null;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void RefreshContent(object payload)
    {
	    base.RefreshContent(payload);

        int position = m_leaderboard.GetPlayerPosition();
        DivisionsData currentDivision = m_leaderboard.CurrentDivisionsData;
        // Promotion needs a position within the promotion slots and a division below 12;
        // relegation needs a position at or beyond the relegation slots and a division above 0. If
        // both hold, promotion wins. Example: 10 promotion slots, position 3 and division 5 give
        // promotion, and the new division is the saved division plus 1.
        bool wasPromoted = position <= currentDivision.Promotionslots && (int)currentDivision.DIVISION < 12;
        bool wasRelegated = position >= currentDivision.Relegationslots && (int)currentDivision.DIVISION > 0;

        int newDivision = EllaRiaManager<Save>.Current.m_currentDivision + (wasPromoted ? 1 : wasRelegated ? -1 : 0);

        m_divisionsScrollRect.ItemCount = m_leaderboard.Divisions.Length;
        // Uses the same reversed indexing as the divisions list, length - 1 - newDivision.
        m_divisionsScrollRect.Snap(m_leaderboard.Divisions.Length - 1 - newDivision);

        m_promotion.SetActive(wasPromoted);
        m_relegation.SetActive(wasRelegated);
        m_missedpromotion.SetActive(!wasPromoted && !wasRelegated);

        if (wasPromoted) 
        {
            m_promotionLabel.text = Game.Localise(LocalisationKeys.LEAGUE_END_PROMOTED, Leaderboard.GetDivisionName(newDivision));
        } 
        else if (wasRelegated) 
        {
            m_relegationLabel.text = Game.Localise(LocalisationKeys.LEAGUE_END_RELEGATED, Leaderboard.GetDivisionName(newDivision));
        }
    }

    public void ClickContinue()
    {
        int position = m_leaderboard.GetPlayerPosition();

        // Completes the leaderboard before leaving for the home screen.
        m_leaderboard.Complete();

        ZalnoviaScreenManager.GoToScreen(ScreenNames.HomeScreen);
    }
}

/*
 * Declares plain records for league results and players, plus the screen shown when a league ends.
 * RefreshContent shows the player's division icon and name, sizes the player list to the
 * leaderboard entries and snaps it to the player's position. Continue moves on to the division
 * results screen.
 */
using System.Collections.Generic;
using Zalnovia;
using UnityEngine;
using UnityEngine.UI;

public class LeagueResults
{
    public List<LeaguePlayer> Players = new List<LeaguePlayer>();
}

public class LeaguePlayer
{
    public int Rank;
    public string ProfilePicture;
    public string Name;
    public int Score;
    public bool IsLocalPlayer;
}

public class UILeagueEndedScreen : ZalnoviaScreenBase
{
	[Header("League Ended Screen")]
	[SerializeField]
    Leaderboard m_leaderboard = null;
	[SerializeField]
    PlayerProfile m_playerProfile = null;
	[SerializeField]
    ZalnoviaScrollRect m_playersScrollRect = null;

	[Header("Player Division")]
	[SerializeField]
    UIGenericItem m_playerDivision = null;

    /// <summary>
    /// Fills the division item by its "Icon" and "Name" keys and sizes the scroller before
    /// snapping.
    /// </summary>
    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);

        Division division = m_leaderboard.CurrentDivisionsData.DIVISION;

        m_playerDivision.Set("Icon", Game.Palette.GetDivisionIcon(division));
        m_playerDivision.Set("Name", Leaderboard.GetDivisionName(division));

        m_playersScrollRect.ItemCount = m_leaderboard.GetEntries().Count;
        m_playersScrollRect.Snap(m_leaderboard.GetPlayerPosition());
    }

    public void ClickContinue()
    {
        ZalnoviaScreenManager.GoToScreen(ScreenNames.LeagueDivisionResultsScreen);
    }
}

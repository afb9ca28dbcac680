/*
 * Shows the leaderboard as two panels, the player's league scroller and a divisions list, switched
 * by ShowLeaderboard and ShowDivisions. On entry it fills the division header, sizes the divisions
 * list, sets the countdown, and snaps both scrollers to the player. It also starts a
 * once-per-second loop that swaps the view-divisions button for view-results once the leaderboard
 * has ended; leaving the screen stops that loop.
 */
using Zalnovia;
using System.Collections;
using UnityEngine;

public class UILeaderboardScreen : ZalnoviaScreenBase
{
	[Header("Leaderboard Screen")]
	[SerializeField]
    Divisions m_divisions = null;

	[SerializeField]
    Leaderboard m_leaderboardData = null;

	[Header("Leaderboard")]
    [SerializeField] GameObject m_leaderboardParent = null;
	[SerializeField]
    ZalnoviaScrollRect m_myLeagueScrollRect = null;
	[SerializeField]
    CountdownTimer m_countdownTimer = null;
	[SerializeField]
    ZalnoviaButton m_viewResultsBtn = null;
    [SerializeField] UIButtonSpawner m_viewDivisionsBtn = null;

	[Header("Divisions")]
    [SerializeField] GameObject m_divisionsParent = null;
	[SerializeField]
    ZalnoviaScrollRect m_divisionScrollRect = null;
	[SerializeField]
    ZalnoviaTextPro m_divisionLabel = null;
	[SerializeField]
    ZalnoviaImage m_divisionIcon = null;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

		Division division = m_leaderboardData.CurrentDivisionsData.DIVISION;
        m_divisionLabel.text = division.ToString();
	    m_divisionIcon.sprite = Game.Palette.GetDivisionIcon(division);

        m_divisionScrollRect.ItemCount = m_divisions.dataArray.Length;
        m_countdownTimer.TargetDate = EllaRiaManager<Save>.Current.m_divisionEndTime;

        Recenter();

	    // A new loop starts on every entry; OnWillTransitionOut stops all coroutines so the loops
	    // do not pile up.
	    StartCoroutine(EverySecond());
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        StopAllCoroutines();
    }

	public void ShowDivisions()
    {
        m_leaderboardParent.SetActive(false);
        m_divisionsParent.SetActive(true);
        m_divisionScrollRect.RefreshContent();
    }

    public void ShowLeaderboard()
    {
        m_leaderboardParent.SetActive(true);
        m_divisionsParent.SetActive(false);
        m_myLeagueScrollRect.RefreshContent();
    }

    /// <summary>
    /// Re-checks HasEnded every real second while the screen is shown.
    /// </summary>
    IEnumerator EverySecond()
    {
        while(true)
        {
            m_viewDivisionsBtn.gameObject.SetActive(!m_leaderboardData.HasEnded);
            m_viewResultsBtn.gameObject.SetActive(m_leaderboardData.HasEnded);
            yield return new WaitForSecondsRealtime(1.0f);
        }
    }

    /// <summary>
    /// The league scroller snaps to the player's zero-based index. Division d maps to item
    /// ItemCount minus (d + 1): with 13 items, division 0 snaps to item 12.
    /// </summary>
    public void Recenter()
    {
        m_myLeagueScrollRect.Snap(m_leaderboardData.GetPlayerPosition() - 1);
        m_divisionScrollRect.Snap(m_divisionScrollRect.ItemCount - (EllaRiaManager<Save>.Current.m_currentDivision + 1));
    }
}

/*
 * Shows the player's league standing and animates the player's row moving from its old place to
 * its new one. OnWillTransitionIn compares the current position with the saved last position to
 * pick a starting sibling slot, fills four neighbouring rows around the player, and records the
 * new position. Animate runs once the transition has finished and moves the player item one
 * sibling step every half second until it reaches endRow. Leaving the screen stores the position
 * again and saves. The special cases treat 1 as the top position and 100 as the bottom.
 */
using Zalnovia;
using System.Collections;
using UnityEngine;

public class UILeaderboardPositionUpdatedScreen : ZalnoviaScreenBase
{
	[Header("Leaaderboard Position Updated")]

	[SerializeField]
    Leaderboard m_leaderboardData = null;
	[SerializeField]
    CountdownTimer m_countdownTimer = null;
	[SerializeField]
    ZalnoviaText m_standingsLabel = null;
	[SerializeField]
    ZalnoviaText m_countdownLabel = null;
	[SerializeField]
    ZalnoviaTextPro m_leagueTitle = null;
	[SerializeField]
    ZalnoviaImage m_leagueIconImage = null;

	[Header("Scroller Items")]

	[SerializeField]
    LeagueScrollerItem m_playerItem = null;
    [SerializeField] LeagueScrollerItem[] m_items = null;

    /// <summary>
    /// Sibling index where the player row ends; startRow is where it begins. Both default to the
    /// middle value 2.
    /// </summary>
    int endRow = 2;
    int startRow = 2;

    public override void OnWillTransitionIn ()
    {
	    base.OnWillTransitionIn();

	    // Compared against local time; once the division has ended, the standings label replaces
	    // the countdown.
	    bool hasEnded = EllaRiaManager<Save>.Current.m_divisionEndTime <= System.DateTime.Now;
	    
        m_countdownTimer.gameObject.SetActive(!hasEnded);
        m_countdownLabel.gameObject.SetActive(!hasEnded);
        m_standingsLabel.gameObject.SetActive(hasEnded);

	    m_countdownTimer.TargetDate = EllaRiaManager<Save>.Current.m_divisionEndTime;

        Division division = m_leaderboardData.CurrentDivisionsData.DIVISION;
        m_leagueTitle.text = division.ToString();
	    m_leagueIconImage.sprite = Game.Palette.GetDivisionIcon(division);

        // Show league info
        int position = m_leaderboardData.GetPlayerPosition();
        // The position is one-based, while rows are addressed by a zero-based index.
        int index = position - 1;

        m_playerItem.DisplayLeaderboardRow(index);

        endRow = 2;
        startRow = 2;

        // A smaller number means the player moved up, so the row starts at the bottom slot 4 and
        // climbs; moving down starts at slot 0. Example: last position 10, now 7, gives startRow 4
        // and endRow 2. An unchanged position keeps startRow 2, so nothing moves.
        if (position < EllaRiaManager<Save>.Current.m_lastLeaderboardPosition || EllaRiaManager<Save>.Current.m_lastLeaderboardPosition == 100)
        {
            startRow = 4;
        } 
        else if (position > EllaRiaManager<Save>.Current.m_lastLeaderboardPosition || EllaRiaManager<Save>.Current.m_lastLeaderboardPosition == 1)
        {
            startRow = 0;
        }

        // At first place the player takes slot 0 and all four items show the rows below.
        if (position == 1)
        {
            endRow = 0;
            m_items[0].DisplayLeaderboardRow(index + 1);
            m_items[1].DisplayLeaderboardRow(index + 2);
            m_items[2].DisplayLeaderboardRow(index + 3);
            m_items[3].DisplayLeaderboardRow(index + 4);
        }
        else if (position == 2)
        {
            // At second place, one row above and three below. For example, index 1 fills rows 0,
            // 2, 3 and 4.
            endRow = 1;

            m_items[0].DisplayLeaderboardRow(index - 1);
            m_items[1].DisplayLeaderboardRow(index + 1);
            m_items[2].DisplayLeaderboardRow(index + 2);
            m_items[3].DisplayLeaderboardRow(index + 3);
        }
        else if (position == 100)
        {
            // At last place the player sits in slot 4 under the four rows above it.
            endRow = 4;

            m_items[0].DisplayLeaderboardRow(index - 4);
            m_items[1].DisplayLeaderboardRow(index - 3);
            m_items[2].DisplayLeaderboardRow(index - 2);
            m_items[3].DisplayLeaderboardRow(index - 1);
        }
        else if (position == 99)
        {
            endRow = 3;

            m_items[0].DisplayLeaderboardRow(index - 3);
            m_items[1].DisplayLeaderboardRow(index - 2);
            m_items[2].DisplayLeaderboardRow(index - 1);
            m_items[3].DisplayLeaderboardRow(index + 1);
        }
        else 
        {
            // Any other position shows two rows above and two below, with the player in the middle
            // slot.
            m_items[0].DisplayLeaderboardRow(index - 2);
            m_items[1].DisplayLeaderboardRow(index - 1);
            m_items[2].DisplayLeaderboardRow(index + 1);
            m_items[3].DisplayLeaderboardRow(index + 2);
        }

        // Update the last position
        EllaRiaManager<Save>.Current.m_lastLeaderboardPosition = position;
        
        // Placing the player at startRow before the transition in gives Animate its starting
        // point.
        m_playerItem.transform.SetSiblingIndex(startRow);
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        // Overwrites the stored position with the current one and persists the save.
        EllaRiaManager<Save>.Current.m_lastLeaderboardPosition = m_leaderboardData.GetPlayerPosition();
        SaveManager.Save();
    }

    public override void OnHasTransitionedIn()
    {
        StartCoroutine(Animate());
    }

    /// <summary>
    /// Every 0.5 s of real time, moves the player one sibling step in the direction set by
    /// comparing endRow with startRow. Example: from 4 to 2 takes two steps, about one second. If
    /// the start already equals the end, the loop exits at once.
    /// </summary>
    IEnumerator Animate()
    {
        Transform playerTransform = m_playerItem.transform;

        Debug.Log(string.Format("Animating from row {0} to {1}", startRow, endRow));

        while (playerTransform.GetSiblingIndex() != endRow)
        {
            yield return new WaitForSecondsRealtime(0.5f);

            if (endRow < startRow)
            {
                playerTransform.SetSiblingIndex(playerTransform.GetSiblingIndex() - 1);
            } 
            else 
            {
                playerTransform.SetSiblingIndex(playerTransform.GetSiblingIndex() + 1);
            }
        }
    }

    public void ClickContinue()
	{
        // Goes to the series screen when any series is newly unlocked; otherwise goes home.
        if (Game.SeriesList.NewSeriesUnlocked() > 0)
        {
            GoToScreen(ScreenNames.SeriesScreen);
        }
        else
        {
            GoToScreen(ScreenNames.HomeScreen);
        }
    }
}

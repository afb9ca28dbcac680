/*
 * Fills one row of a league list from a Leaderboard asset when the scroller assigns it an index.
 * Two extra rows sit at indices 30 and 70. They set the Promotion and Demotion animator flags
 * instead of showing an entry, so indices after them are shifted back to leaderboard positions.
 * Entry rows show name, rank, coins and a player highlight.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeagueScrollerItem : ZalnoviaScrollerItem 
{
    [SerializeField] ZalnoviaText m_rank = default;
    [SerializeField] ZalnoviaText      m_playerName = default;
    [SerializeField] ZalnoviaTextPro      m_playerNamePro = default;
    [SerializeField] ZalnoviaText      m_reward = default;
    [SerializeField] ZalnoviaImage         m_bgd = default;
    [SerializeField] ZalnoviaImage         m_coinIcon = default;
    [SerializeField] ZalnoviaImage         m_playerPic = default;
    [SerializeField] ZalnoviaImage      m_leftArrow = default;
    [SerializeField] ZalnoviaImage      m_rightArrow = default;
    [SerializeField] Leaderboard      m_leaderboardData = default;
	[SerializeField] private GameObject m_ownPlayerHighlight = default;

    Color m_normalColor;

	private ZalnoviaAnimatedUI m_animator;

    protected override void Awake() 
    {
        base.Awake();
        // The prefab's background colour is saved so every displayed row can reset to it.
        m_normalColor = m_bgd.color;
    }
    
    protected override void OnIndexChanged(int index)
    {
        base.OnIndexChanged(index);

        // Can happen just awaiting the replay from server
        if(m_coinIcon == null)
            return;

        // Fetched lazily on the first index change. It may stay null, so every use is guarded.
        if(m_animator == null)
            m_animator = GetComponent<ZalnoviaAnimatedUI>();

        // We insert the link league between diamond league positions
        int leaderboardIndex = index;
        // Index 31 reads entry 30 and index 71 reads entry 69, since one inserted row sits before
        // each.
        if(index > 30)
            leaderboardIndex --;
        if(index > 70)
            leaderboardIndex --;

        bool isLastPromotion = (index == 30);
        bool isFirstRelegation = (index == 70);

        if(m_animator != null)
        {
            m_animator.SetBool("Promotion", isLastPromotion);
            m_animator.SetBool("Demotion", isFirstRelegation);
        }

        // Rows 30 and 70 show no entry data, so their text fields keep whatever they held before.
        if(!isLastPromotion && !isFirstRelegation)
            DisplayLeaderboardRow(leaderboardIndex);
	}

    public void DisplayLeaderboardRow(int leaderboardIndex)
    {
        LeaderboardEntry entry = (m_leaderboardData != null) ? m_leaderboardData.GetEntry(leaderboardIndex) : null;
        // A missing data asset or entry leaves the row untouched, including its active state.
        if(entry == null)
            return;

        gameObject.SetActive(true);
        m_bgd.color = m_normalColor;
        if(m_animator != null)
            m_animator.SetBool("Highlight", entry.m_isPlayer);

        if(m_playerName)
        {
            m_playerName.text = entry.m_playerName;
            m_playerName.alignment = TextAnchor.MiddleLeft;
        }

        if(m_playerNamePro)
        {
            m_playerNamePro.text = entry.m_playerName;
        }

        if(m_rank != null)
            m_rank.text = (leaderboardIndex + 1).ToString();

        m_coinIcon.gameObject.SetActive(true);
        m_playerPic.gameObject.SetActive(true);

        if(m_leftArrow != null)
            m_leftArrow.gameObject.SetActive(false);

        if(m_rightArrow != null)
            m_rightArrow.gameObject.SetActive(false);

        if(m_ownPlayerHighlight != null)
            m_ownPlayerHighlight.SetActive(entry.m_isPlayer);

        m_reward.text = entry.m_gold.ToString("N0");
    }
}

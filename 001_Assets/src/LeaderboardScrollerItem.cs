/*
 * Fills one leaderboard row when the scroller assigns it an index. Row 5 is drawn as the local
 * player's row, with the saved player name and the highlight background. Rows below index 10 show
 * a reward and later rows hide it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardScrollerItem : ZalnoviaScrollerItem 
{
    [SerializeField] ZalnoviaText      m_playerName = default;
    [SerializeField] ZalnoviaText      m_reward = default;
    [SerializeField] ZalnoviaImage         m_bgd = default;

    public Color normalColor = default;
    public Color highlightColor = default;

    protected override void OnIndexChanged(int index )
    {
        base.OnIndexChanged(index);

        // Both branches set every colour, so a row that changes index never keeps the other
        // branch's colours.
        if(index == 5)
        {
            //our own data
            m_playerName.text = EllaRiaManager<Save>.Current.m_playerName;
            m_playerName.color = normalColor;
            m_reward.color = normalColor;
            m_itemText.color = normalColor;
            m_bgd.color = highlightColor;
        }
        else
        {
            m_playerName.text = "Other player";
            m_playerName.color = Color.white;
            m_reward.color = Color.white;
            m_itemText.color = Color.white;
            m_bgd.color = normalColor;
        }

        if(index < 10)
        {
            m_reward.text = "50,000";
            m_reward.gameObject.SetActive(true);
        }
        else
        {
            m_reward.gameObject.SetActive(false);
        }
    }
}

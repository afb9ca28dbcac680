/*
 * Scroller row for one league division. It shows the division's icon, name and card-drop perk, and
 * switches its On animator state for the division the player moves into after this league's
 * results.
 */
using UnityEngine;

public class UILeagueResultsDivisionScrollerItem : ZalnoviaScrollerItem
{
    [SerializeField]
    private PlayerProfile m_playerProfile;

    [SerializeField]
    private Leaderboard m_leaderboard;

    [SerializeField]
    private ZalnoviaText m_name;
    [SerializeField]
    private ZalnoviaText m_perks;
    [SerializeField]
    private ZalnoviaImage m_icon;

    [SerializeField]
    private ZalnoviaAnimatedUI m_animator;

    [Header("Player Division")]
    [SerializeField]
    private GameObject m_playerDivisionObject;

    [SerializeField]
    private ZalnoviaImage m_playerProfileImage;

    protected override void OnIndexChanged(int index)
    {
        base.OnIndexChanged(index);

        // Rows run in reverse, so index 0 shows the last entry in Divisions; with 5 divisions,
        // index 0 maps to 4.
        var metadata = m_leaderboard.GetDivision(m_leaderboard.Divisions.Length - 1 - index);
        if (metadata == null) return;

        // The multiplier becomes a percentage bonus: 1.25 gives 25, and any value at or below 1
        // shows the no-perks text.
        var perkValue = UnityEngine.Mathf.RoundToInt((metadata.Carddropmultiplier - 1f) * 100f);
        var perkStr = (perkValue <= 0) ? LocalisationKeys.DIVISION_NO_PERKS : LocalisationKeys.DIVISION_PERKS;

        m_icon.sprite = Game.Palette.GetDivisionIcon(metadata.DIVISION);
        m_name.text = Leaderboard.GetDivisionName(metadata.DIVISION);
        m_perks.text = Game.Localise(perkStr, perkValue);

        DisplayPlayerPicture(m_leaderboard.Divisions.Length - 1 - index);
    }

    private void DisplayPlayerPicture(int divisionIndex)
    {
        var currentDivision = EllaRiaManager<Save>.Current.m_currentDivision;
        var position = m_leaderboard.GetPlayerPosition();

        var currentData = m_leaderboard.CurrentDivisionsData;

        var promoted = position <= currentData.Promotionslots && (int)currentData.DIVISION < 12;
        var demoted = position >= currentData.Relegationslots && (int)currentData.DIVISION > 0;

        // Promotion is checked before relegation. From saved division 5 at position 2 with 3
        // promotion slots, the player lands in 6; division numbers 12 and 0 stop any further move
        // up or down.
        currentDivision += promoted ? 1 : demoted ? -1 : 0;

        bool isPlayer = divisionIndex == currentDivision;
        m_animator.SetBool("On", isPlayer);

        if (isPlayer)
        {
            m_playerProfileImage.sprite = m_playerProfile.ProfilePic;
        }
    }
}

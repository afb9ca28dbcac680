/*
 * Scroller row for one leaderboard entry. It binds the rank, name, gold score and a local-player
 * flag, then loads the profile picture after a short delay.
 */
using System.Collections;

using UnityEngine;

public class UILeagueResultsPlayerScrollerItem : ZalnoviaScrollerItem
{
    [SerializeField]
    private Leaderboard m_leaderboard;

    [SerializeField]
    private UIGenericItem m_boundFields;

    /// <summary>
    /// Scroller rows are reused for other indices, so late coroutines and picture callbacks check
    /// this id and drop their result if the row now shows someone else.
    /// </summary>
    private string m_currentUserId;

    protected override void OnIndexChanged(int index)
    {
        base.OnIndexChanged(index);

        var entry = m_leaderboard.GetEntry(index);
        if (entry == null) return;

        bool isLocalPlayer = entry.m_zalnoviaUserId == Game.LoginManager.UserId;

        m_currentUserId = entry.m_zalnoviaUserId;

        // Rank is one-based: index 0 is shown as 1.
        m_boundFields.Set("Rank", index + 1);
        m_boundFields.Set("PlayerName", entry.m_playerName);
        m_boundFields.Set("Score", entry.m_gold);
        m_boundFields.Set("IsLocalPlayer", isLocalPlayer);

        // Unity cannot start a coroutine on an inactive object. StopAllCoroutines cancels any
        // fetch still waiting for the previous entry.
        if (gameObject.activeInHierarchy)
        {
            StopAllCoroutines();
            StartCoroutine(FetchProfilePicture(m_currentUserId));
        }
    }

    private IEnumerator FetchProfilePicture(string userId)
    {
        // A slight delay helps to prevent the editor becoming unresponsive.
        yield return new WaitForSeconds(0.1f);

        var zalnoviaUser = ZalnoviaSingleton<ZalnoviaSocial>.Get.GetUser(userId);
        if (zalnoviaUser != null && userId == m_currentUserId)
        {
            Game.LoginManager.FetchFacebookProfilePicture(zalnoviaUser.FacebookID, (texture) => GotPlayerPicture(userId, texture));
        }
    }

    private void GotPlayerPicture(string userId, Texture2D profilePicture)
    {
        if (userId == m_currentUserId && profilePicture != null)
        {
            m_boundFields.Set("PlayerPicture", profilePicture);
        }
    }
}

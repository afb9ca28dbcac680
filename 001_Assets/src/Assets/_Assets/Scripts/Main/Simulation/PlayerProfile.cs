/*
 * Holds a profile picture and a UserData for one racer. For the player profile, Current refreshes
 * name and total flags from the save on every read. Other profiles keep the name given by SetUser
 * and a random flag count near the player's.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "F1/Prototype/Player Profile")]
public class PlayerProfile : ScriptableObject
{
    [SerializeField] bool m_isPlayer;

    [SerializeField] Sprite m_defaultProfilePic;

    Sprite m_profilePic;
    public Sprite ProfilePic
    {
        get
        {
            if(m_profilePic != null) { return m_profilePic; }
            return m_defaultProfilePic;
        }
        set
        {
            m_profilePic = value;
        }
    }

    UserData m_current = new UserData();
    public UserData Current
    {
        get
        {
            if(m_isPlayer)
            {
                m_current.FlagCount = EllaRiaManager<Save>.Current.GetTotalFlags();
                m_current.UserName = EllaRiaManager<Save>.Current.m_playerName;
            }

            return m_current;
        }
    }

    public void SetUser(string username, long socialID)
    {
        m_current.UserName = username;
        FakeRivalFlags();
    }

    public void FakeRivalFlags()
    {
        var playerFlags = EllaRiaManager<Save>.Current.GetSeriesFlags(Game.SeriesList.CurrentSeriesIndex);
        var flagRange = playerFlags != 0 ? playerFlags / 2 : 5;
        // Unity's int Random.Range excludes its max: 10 player flags give 5..14, and 0 flags use a
        // range of 5, giving -5..4, clamped to 0.
        int numFlags = Random.Range(playerFlags - flagRange, playerFlags + flagRange);
        m_current.FlagCount = Mathf.Max(numFlags, 0);
    }
}

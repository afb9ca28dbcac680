using QuaroLia;
using UnityEngine;

/// <summary>
/// A row of the race finished standings: the team at its position, with its points.
/// </summary>
public class UITeamScrollerItem : MonoBehaviour
{
    [SerializeField]
    private PlayerProfile m_player;
    [SerializeField]
    private PlayerProfile m_rival;

    [SerializeField]
    private ZalnoviaText m_positionLabel;
    [SerializeField]
    private ZalnoviaText m_nameLabel;
    [SerializeField]
    private ZalnoviaText m_pointsLabel;
    [SerializeField]
    private ZalnoviaImage m_teamStripe;
    [SerializeField]
    private GameObject m_playerHighlight;

    private int m_position;

    /// <summary>The standings position (0 for the winning team) this row shows.</summary>
    public int Position
    {
        get { return m_position; }
        set
        {
            m_position = value;
            Refresh();
        }
    }

    private void Refresh()
    {
        TeamInfo team = Game.Race.Cars.GetTeamAtRank(m_position);

        m_positionLabel.text = (m_position + 1).ToString();
        m_pointsLabel.text = team.Score.ToString("N0");
        m_teamStripe.color = Game.Palette.TeamColor(team.Team);

        if (team.Team == Team.Player)
        {
            m_nameLabel.text = m_player.Current.UserName;
        }
        else if (team.Team == Team.Rival)
        {
            m_nameLabel.text = m_rival.Current.UserName;
        }
        else
        {
            m_nameLabel.text = team.Name;
        }

        if (m_playerHighlight != null)
        {
            m_playerHighlight.SetActive(team.Team == Team.Player);
        }
    }
}

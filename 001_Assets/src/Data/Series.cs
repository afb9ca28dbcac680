using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One series: its look, its entry fee and flags, its tracks, and the teams the player races against in it.
/// </summary>
[Serializable]
public class Series
{
    public string m_seriesTitle;
    public string m_seriesDifficulty;
    public Sprite m_seriesImage;
    public Sprite m_seriesPreviewImage;
    public Color m_colour = Color.white;

    [Header("Rewards")]
    public int m_wager;
    public int m_trophiesGainedOnWin;
    public int m_trophiesLostOnLoss;
    public int m_flagRequirement;
    public int m_maxFlags;

    [Header("Tracks")]
    public F1TrackData[] m_trackDatas;

    [Header("Opponents")]
    [Tooltip("The rival first, then the AI teams")]
    public TeamLoadout[] m_aiLoadouts;

    public TeamLoadout PlayerLoadout { get { return Game.PlayeLoadout; } }

    public TeamLoadout RivalLoadout { get { return m_aiLoadouts != null && m_aiLoadouts.Length > 0 ? m_aiLoadouts[0] : null; } }

    /// <summary> The loadouts of every team in a race of this series, the player's first. </summary>
    public QuaroLia.TeamLoadoutData[] GetLoadoutData()
    {
        List<QuaroLia.TeamLoadoutData> loadouts = new List<QuaroLia.TeamLoadoutData>();
        loadouts.Add(PlayerLoadout.Data);

        if (m_aiLoadouts != null)
        {
            foreach (TeamLoadout loadout in m_aiLoadouts)
            {
                loadouts.Add(loadout.Data);
            }
        }

        return loadouts.ToArray();
    }
}

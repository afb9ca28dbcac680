using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The series the player can race in, the tutorial's loadout, and whether the next race is a race weekend one.
/// </summary>
[CreateAssetMenu(menuName = "F1/Series List")]
public class SeriesList : ScriptableObject
{
    private const string k_seriesKey = "series";

    public Series[] m_series;

    [SerializeField]
    private TeamLoadout m_ftuePlayerLoadout;

    private bool m_isRaceWeekend;

    public TeamLoadout FTUEPlayerLoadout { get { return m_ftuePlayerLoadout; } }

    public bool IsRaceWeeekend { get { return m_isRaceWeekend; } }

    /// <summary> The highest series the player has reached. </summary>
    public int CurrentSeriesIndex
    {
        get
        {
            if (m_series == null || m_series.Length == 0)
            {
                return 0;
            }
            return Mathf.Clamp(EllaRiaManager<Save>.Current.GetCurrentSeries(), 0, m_series.Length - 1);
        }
    }

    public Series CurrentSeries { get { return GetSeries(CurrentSeriesIndex); } }

    public Series GetSeries(int index)
    {
        return m_series != null && index >= 0 && index < m_series.Length ? m_series[index] : null;
    }

    public TeamLoadout GetPlayerLoadout()
    {
        return Game.PlayeLoadout;
    }

    public TeamLoadout GetAIRivalLoadout()
    {
        Series series = CurrentSeries;
        return series != null ? series.RivalLoadout : null;
    }

    /// <summary>
    /// The index of a series reached since the player last looked at the series list, or 0 if there is none
    /// (the first series is never newly unlocked).
    /// </summary>
    public int NewSeriesUnlocked()
    {
        int current = CurrentSeriesIndex;
        return current > EllaRiaManager<Save>.Current.m_seenSeries ? current : 0;
    }

    public void SetAsRaceWeekend(bool isRaceWeekend = true)
    {
        m_isRaceWeekend = isRaceWeekend;
    }

    public F1TrackData GetTrackByGUID(string guid)
    {
        foreach (F1TrackData track in GetAllTracks())
        {
            if (track.GUID == guid)
            {
                return track;
            }
        }
        return null;
    }

    public F1TrackData GetTrackByName(string trackName)
    {
        foreach (F1TrackData track in GetAllTracks())
        {
            if (track.name == trackName || track.GrandPrixName == trackName || track.PrefabName == trackName)
            {
                return track;
            }
        }
        return null;
    }

    /// <summary>
    /// Updates each series' fee and flags from the content ("series", in the same order as the list).
    /// </summary>
    public void SetDataFromServer(ResponseHelper data)
    {
        List<IDictionary<string, object>> seriesData = data.GetList<IDictionary<string, object>>(k_seriesKey);

        for (int i = 0; i < seriesData.Count && m_series != null && i < m_series.Length; i++)
        {
            ResponseHelper entry = new ResponseHelper(seriesData[i]);
            Series series = m_series[i];

            series.m_wager = entry.GetInt("wager", series.m_wager);
            series.m_trophiesGainedOnWin = entry.GetInt("trophiesGainedOnWin", series.m_trophiesGainedOnWin);
            series.m_trophiesLostOnLoss = entry.GetInt("trophiesLostOnLoss", series.m_trophiesLostOnLoss);
            series.m_flagRequirement = entry.GetInt("flagRequirement", series.m_flagRequirement);
            series.m_maxFlags = entry.GetInt("maxFlags", series.m_maxFlags);
        }
    }

    private IEnumerable<F1TrackData> GetAllTracks()
    {
        if (m_series == null)
        {
            yield break;
        }

        foreach (Series series in m_series)
        {
            if (series == null || series.m_trackDatas == null)
            {
                continue;
            }

            foreach (F1TrackData track in series.m_trackDatas)
            {
                if (track != null)
                {
                    yield return track;
                }
            }
        }
    }
}

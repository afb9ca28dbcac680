/*
 * Fills in the upper-cased track name and the country flag from RaceManager's track data on each
 * refresh, provided the manager and its track data exist.
 */
using UnityEngine;

public class UITrackInfoOverlay : ZalnoviaScreenBase
{
    [SerializeField] private ZalnoviaImage m_trackFlag;
    [SerializeField] private ZalnoviaText m_trackName;

    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);

        if (RaceManager.HasInstance && RaceManager.TrackData != null)
        {
            m_trackName.text = RaceManager.TrackData.GrandPrixName.ToUpper();
            m_trackFlag.sprite = RaceManager.TrackData.CountryFlag;
        }
    }
}

/*
 * On each race refresh, fills the image by the track wetness clamped to 0..1.
 */
using UnityEngine;

public class TrackRainMeter : UpdateDuringRace
{
    private ZalnoviaImage slider;
    private void Awake()
    {
        slider = this.GetComponent<ZalnoviaImage>();
    }

    protected override void refresh()
    {
        slider.fillAmount = Mathf.Clamp01( Game.Race.TrackWetness);
    }
}

/*
 * Overlay that shows the qualifying weather and temperature for the loaded track. It updates when
 * its content is refreshed and whenever the global TrackSet event fires; that event is subscribed
 * once in Awake.
 */
using TMPro;
using UnityEngine;
using QuaroLia;

public class UITrackOverviewOverlay : ZalnoviaScreenBase
{
	#region Editor

	[Header("Weather")]
	[SerializeField] private UIWeatherIndicator				m_weather;
	[SerializeField] private ZalnoviaTextPro					m_temperature;
	[SerializeField] private ZalnoviaTextPro					m_temperatureSymbol;

	#endregion

	protected override void Awake()
	{
		base.Awake();

		// Track is loaded and other popups showing weather, so tell this screen
		EventRouter.Global.Subscribe(UpdateTrackInfo, F1EventCode.TrackSet);
	}

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);

		UpdateTrackInfo();
	}

	private void UpdateTrackInfo()
	{
		F1TrackData trackData = !RaceManager.HasTrackData ? null : RaceManager.TrackData;

		// Without track data nothing is written, so the indicators keep whatever they last showed.
		if (trackData != null)
		{
			// Weather
			m_weather.Weather			= Game.Race.QualifyingWeather;
			m_temperature.text			= LocalisationUtils.LocaliseTemperature(Game.Race.QualifyingTemperature).ToString("N0");
			m_temperatureSymbol.text	= LocalisationUtils.TemperatureSymbol;
		}
	}
}

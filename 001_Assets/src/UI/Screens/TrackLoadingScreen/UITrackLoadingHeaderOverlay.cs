/*
 * Header overlay for track loading that moves through matchmaking, qualifying and tyre-selection
 * states, fires an animator trigger for each and redraws series, lap and weather info. Entering
 * the screen resets the state to Matchmaking. Update then polls until the track loading screen is
 * current and ShowQualifying's conditions hold. The TrackSet event redraws the info, and the
 * tyre-selection event switches to TyreSelection from any state.
 */
using QuaroLia;
using TMPro;
using UnityEngine;

public class UITrackLoadingHeaderOverlay : ZalnoviaScreenBase
{
	#region Editor

	[SerializeField] private ZalnoviaAnimatedUI	m_animator;

	[Header("Series")]
	[SerializeField] private GameObject			m_seriesParent;
	[SerializeField] private ZalnoviaTextPro		m_seriesName;
	[SerializeField] private ZalnoviaTextPro		m_seriesDifficulty;
	[SerializeField] private ZalnoviaImage			m_seriesImage;

	[Header("Track")]
	[SerializeField] private GameObject			m_trackParent;
	[SerializeField] private ZalnoviaTextPro		m_trackName;
	[SerializeField] private ZalnoviaTextPro		m_trackCountry;
	[SerializeField] private ZalnoviaTextPro		m_lapCount;

	[Header("Weather")]
	[SerializeField] private UIWeather[]		m_weatherRace;

	#endregion

	private EState		m_currentState;


	protected override void Start()
	{
		base.Start();

		 SubscribeToEvent(UpdateTrackInfo, F1EventCode.TrackSet);
		 SubscribeToEvent(ShowTyreSelection, F1EventCode.QualifyingTyreSelection);
	}

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();

		// We always have this overlay visible if the track loading screen is a thing
		m_currentState = EState.Matchmaking;
	}

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);

		UpdateTrackInfo();
	}

	private void Update()
	{
		// Check if gearing screen has closed
		if (m_currentState == EState.Matchmaking &&
			Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.TrackLoadingScreen)
			ShowQualifying();
	}

	public void ShowQualifying()
	{
		if (Game.Race != null && !Game.FTUE.IsFTUEInPracticeRace && RaceManager.HasTrackData)
		{
			m_currentState = EState.Qualifying;
			UpdateTrackInfo();
			m_animator.SetTrigger("Qualifying");
		}
	}

	public void ShowTyreSelection()
	{
		// during ftue don't show tyre selection
		if (!Game.FTUE.IsFTUEInPracticeRace)
		{
			m_currentState = EState.TyreSelection;
			UpdateTrackInfo();
			m_animator.SetTrigger("TyreSelection");
		}
	}

	private void UpdateTrackInfo()
	{
		Series		series = Game.SeriesList.CurrentSeries;
		F1TrackData trackData = !RaceManager.HasTrackData ? null : RaceManager.TrackData;

		// With no current series the series panel is hidden, and its fields keep their old values.
		m_seriesParent.SetActive(series != null);

		// Update Series info
		if (series != null)
		{
			m_seriesName.text = series.m_seriesTitle;
			m_seriesDifficulty.text = series.m_seriesDifficulty;
			m_seriesImage.sprite = series.m_seriesPreviewImage;
		}

		// Update track info
		// No track name so show # laps
		if (Game.Race != null && !Game.FTUE.IsFTUEInPracticeRace)
		{
			// N0 formats with group separators and no decimals, e.g. 1234 becomes "1,234" under an
			// English culture.
			m_lapCount.text = Game.Race.LapCount.ToString("N0");

			for (var weatherIndex = 0; weatherIndex < m_weatherRace.Length; weatherIndex++)
			{
				// Each weather slot shows the race's weather and temperature for its own array
				// index, so slot 0 reads index 0.
				m_weatherRace[weatherIndex].Show(weatherIndex);
			}
		}
	}

	[System.Serializable]
	private struct UIWeather
	{
		[SerializeField] private UIWeatherIndicator	m_weatherIndicator;
		[SerializeField] private ZalnoviaTextPro		m_temperature;
		[SerializeField] private ZalnoviaTextPro		m_temperatureSymbol;

		public void Show(int weatherIndex)
		{
			var weather = Game.Race.GetWeather(weatherIndex);
			var temperature = Game.Race.GetTemperature(weatherIndex);

			m_weatherIndicator.Weather	= weather;
			// LocaliseTemperature converts the temperature and N0 rounds it to a whole number. The
			// symbol is set separately from TemperatureSymbol.
			m_temperature.text			= LocalisationUtils.LocaliseTemperature(temperature).ToString("N0");
			m_temperatureSymbol.text	= LocalisationUtils.TemperatureSymbol;
		}
	}

	private enum EState
	{
		Hidden,
		Matchmaking,
		Qualifying,
		TyreSelection
	}
}

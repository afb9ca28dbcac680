/*
 * Drives the in-race HUD: while the screen transitions in, it subscribes to race callbacks and
 * routed server events, fills in the player and rival headers, and binds the on-track indicators
 * to the current cars. Each frame, Update refreshes the safety car sign, the weather readouts,
 * which driver controls are shown, and the animator flags for who is leading. Routed events show
 * or hide commentary and driver feedback, toggle individual HUD widgets and open the pit panels.
 * Pit panels and the ranking popup are handled together, so opening one side closes the other.
 * When the race finishes, the screen moves on to the winnings or race-finished screen.
 */
using System;
using System.Collections;
using QuaroLia;
using Zalnovia.Core.UDP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIRaceScreen : ZalnoviaScreenBase
{
    /// <summary>
    /// Keys used by routed ToggleHUDWidget events and by ToggleAllWidgets. NONE has no case in
    /// ToggleWidget, so toggling it does nothing.
    /// </summary>
    public enum EWidgetType
    {
        NONE = 0,
        Commentary,
        WeatherWidget,
        SpeedControls,
        DriversWidgets,
        PitControls,
        DriversFeedback,
        LeaderboardButton,
        GeneralRaceControls
    }
    
    [SerializeField]PlayerProfile m_rival = null;
    
    [SerializeField] UICommentary m_uiCommentary = null;
    [SerializeField] GameObject m_pauseButton = null;
    [SerializeField] UIAnimatorToggle m_safetyCarSign = null;
    [SerializeField] ZalnoviaAnimatedUI[] m_raceStateAnimators = null;
    [SerializeField] ZalnoviaAnimatedUI m_leadingAnimator = null;
    
    // components
    [Header("Widgets")]
    [SerializeField] ZalnoviaAnimatedUI m_commentaryWidget = null;
    [SerializeField] ZalnoviaAnimatedUI m_weatherWidget = null;
    [SerializeField] ZalnoviaAnimatedUI m_leaderboardWidget = null;
    [SerializeField] ZalnoviaAnimatedUI m_speedControlsWidget = null;
    [SerializeField] ZalnoviaAnimatedUI m_driversWidget = null;
    [SerializeField] ZalnoviaAnimatedUI m_pitControlsWidget = null;
    [SerializeField] ZalnoviaAnimatedUI m_driversFeedbackWidget = null;
    [SerializeField] ZalnoviaAnimatedUI m_generalRaceControls = null;
    
    [Header("Player")]
    [SerializeField] ZalnoviaText m_playerName = null;
    [SerializeField] ZalnoviaImage m_playerPic = null;
    
    [Header("Rival")]
    [SerializeField] GameObject m_rivalGroup = null;
    [SerializeField] ZalnoviaText m_rivalName = null;
    [SerializeField] ZalnoviaImage m_rivalPic = null;
    
    [Header("In-Race Indicators")]
    [SerializeField] UIDriverIndicator m_driver1Indicator = null;
    [SerializeField] UIDriverIndicator m_driver2Indicator = null;
    [SerializeField] UIDriverIndicator m_rival1Indicator = null;
    [SerializeField] UIDriverIndicator m_rival2Indicator = null;
    [SerializeField] UIDriverIndicator m_safetyCarIndicator = null;
    

    // components
    [Header("Driver 1 UI")]
    [SerializeField] UIDriverFeedback m_driver1Feedback;
    [SerializeField] UIPitControls m_driver1PitControls;
    [SerializeField] UIDrivingStyleControls m_driver1EngineMode;
    [SerializeField] ZalnoviaButton m_driver1PitStopButton;
    
    [Header("Driver 2 UI")]
    [SerializeField] UIDriverFeedback m_driver2Feedback;
    [SerializeField] UIPitControls m_driver2PitControls;
    [SerializeField] UIDrivingStyleControls m_driver2EngineMode;
    [SerializeField] ZalnoviaButton m_driver2PitStopButton;
    
    
    // weather
    [Header("Weather")]
    [SerializeField] ZalnoviaTextPro m_currentWeatherName = null;
    [SerializeField] ZalnoviaTextPro m_temperature = null;
    [SerializeField] ZalnoviaTextPro m_wetness = null;
    [SerializeField] ZalnoviaText m_weatherProgressBar = null;
    [SerializeField] UIWeatherIndicator[] m_nextWeathers = null;

    [SerializeField] string m_temperatureFormat = "{0}";
    [SerializeField] string m_wetnessFormat = "{0}";
        
    /// <summary>
    /// Set to the race's weather change count each time OnWeatherChanged runs.
    /// </summary>
    int m_currentWeatherIndex = -1;
    
    #region ZalnoviaScreenBase

    /// <summary>
    /// The steps run in order. Handlers are subscribed first, then the UI is populated from
    /// Game.Race. OnWeatherChanged is called last so the current weather label is correct before
    /// any change event arrives.
    /// </summary>
    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        
        // listen to race events
        Game.Race.OnRaceStarted += OnRaceStarted;
        Game.Race.OnRaceFinished += OnRaceFinished;
        Game.Race.OnWeatherChanged += OnWeatherChanged;
        
        // listen to server events 
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnReceivedDriverFeedback, MultiplayerEventCode.ShowDriverFeedback));
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnReceivedCommentary, MultiplayerEventCode.ShowCommentary));
        
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnHideDriverFeedback, MultiplayerEventCode.HideDriverFeedback));
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnHideCommentaryAndFeedback, MultiplayerEventCode.HideCommentaryAndFeedback));
        
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnGotPitMessage, F1EventCode.OpenPitOptions));
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnToggleWidgetEvent, ZalnoviaUIEventCode.ToggleHUDWidget));
        
        // populate UI
        m_playerName.text = EllaRiaManager<Save>.Current.m_playerName;

        // Without a rival the whole rival header is hidden. The rival indicators below are still
        // given whatever GetRivalCar returns.
        if (Game.Race.HasRival)
        {
            m_rivalGroup.SetActive(true);
            m_rivalName.text = m_rival.Current.UserName;
            m_rivalPic.sprite = m_rival.ProfilePic;
        }
        else
        {
            m_rivalGroup.SetActive(false);
        }
        
        m_driver1Indicator.SetCarToFollow(Game.Race.Cars.GetLocalPlayerCar(0));
        m_driver2Indicator.SetCarToFollow(Game.Race.Cars.GetLocalPlayerCar(1));
        m_rival1Indicator.SetCarToFollow(Game.Race.Cars.GetRivalCar(0));
        m_rival2Indicator.SetCarToFollow(Game.Race.Cars.GetRivalCar(1));
        m_safetyCarIndicator.SetCarToFollow(Game.Race.Cars.GetSafetyCar());
        
        // During the practice race the pause button is hidden.
        m_pauseButton.SetActive(!Game.FTUE.IsFTUEInPracticeRace);
        
        // Runs once here so retired drivers' controls are already hidden on the first frame. Both
        // pit panels then start closed, hidden with the true argument.
        UpdateDriverControls();
        m_driver1PitControls.Hide(true);
        m_driver2PitControls.Hide(true);

        // weather
        for (int i = 0; i < m_nextWeathers.Length; ++i)
        {
            m_nextWeathers[i].Weather = Game.Race.GetWeather(i);
        }
        
        RaceManager.CameraController.ToggleTrackDiagramCamera(false);
        Game.ScreenManager.CloseAllPopups();
       
        //FTUE
        ToggleAllWidgets(!Game.FTUE.IsFTUEInPracticeRace);

        // enable race manager
        RaceManager.Instance.gameObject.SetActive(true);
        
        OnWeatherChanged( Game.Race.CurrentWeather() );
    }
    
    public override void OnHasTransitionedIn()
    {
        base.OnHasTransitionedIn();
        
        // Keeps the device screen awake while the race is shown.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        if (!Game.FTUE.IsFTUEInPracticeRace)
        {
            // The countdown overlay opened here is closed by OnRaceStarted.
            ZalnoviaScreenManager.OpenOverlay(OverlayNames.CountdownOverlay);
        }
    }
    
    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();
        
        Game.ScreenManager.CloseAllPopups();

        // Game.Race may already be null when the screen leaves, so unsubscribing is skipped in
        // that case.
        if (Game.Race != null)
        {
            Game.Race.OnRaceStarted -= OnRaceStarted;
            Game.Race.OnRaceFinished -= OnRaceFinished;    
            Game.Race.OnWeatherChanged -= OnWeatherChanged;
        }        
    }

    #endregion ZalnoviaScreenBase
    
    // IEnumerators
    IEnumerator FTUEShowCountdown()
    {
        // Waits one second before opening the countdown overlay.
        yield return new WaitForSeconds(1f);
        ZalnoviaScreenManager.OpenOverlay(OverlayNames.CountdownOverlay);
    }
    
    #region EventHandling

    void OnGotPitMessage(Enum enumvalue, object parameter)
    {
        // The payload is the driver index, 0 or 1, and it is passed on to OpenStrategyMenu.
        var value = (int)parameter;
        OpenStrategyMenu(value);
    }
    
    #endregion EventHandling
    
    public override void OnBackButton()
    {
        base.OnBackButton();
        
        ZalnoviaScreenManager.OpenPopup(PopupNames.RaceForfeitPopup);
    }
    
    /// <summary>
    /// Runs every frame but does nothing until Game.Race exists.
    /// </summary>
    void Update()
    {
        if (Game.Race == null)
        {
            return;
        }
        
        m_safetyCarSign.SetActive(Game.Race.IsSafetyCarOnTrack);

        // UpdateWeather returns early while the weather widget's Visible flag is off.
        UpdateWeather();
        UpdateDriverControls();

        var playerRank = Game.Race.Cars.GetTeamRank(Game.Race.PlayerTeamIndex);
        var rivalRank = Game.Race.Cars.GetTeamRank(Game.Race.RivalTeamIndex);

        // Both leading flags are set only when neither team rank equals 99; otherwise both are
        // cleared. For example, player rank 2 and rival rank 5 give LeadingPlayer true and
        // LeadingRival false.
        if (playerRank != 99 && rivalRank != 99)
        {
            bool isLeadingPlayer = playerRank < rivalRank;
            
            m_leadingAnimator.SetBool("LeadingPlayer", isLeadingPlayer);
            m_leadingAnimator.SetBool("LeadingRival", !isLeadingPlayer);
        }
        else
        {
            m_leadingAnimator.SetBool("LeadingPlayer", false);
            m_leadingAnimator.SetBool("LeadingRival", false);
        }

        // Each race-state animator is told whether the ranking popup or the pit controls are open.
        // During the practice race the leaderboard flag is always false.
        foreach (var animator in m_raceStateAnimators)
        {
            var practiceRace = Game.FTUE.IsFTUEInPracticeRace;
            animator.SetBool("IsLeadboardOpen", !practiceRace && Game.ScreenManager.IsPopupOpen(PopupNames.RankingPopup));
            animator.SetBool("ArePitControlsOpen", !practiceRace && m_driver1PitControls.IsVisible || m_driver2PitControls.IsVisible);
        }
    }
    
    /// <summary>
    /// Hides all four controls for a driver whose car is retired and shows them again otherwise. It
    /// assumes both local player cars exist.
    /// </summary>
    void UpdateDriverControls()
    {
        if (Game.Race == null)
            return;
        
        var driver1car = Game.Race.Cars.GetLocalPlayerCar(0);
        var driver2car = Game.Race.Cars.GetLocalPlayerCar(1);

        var isDriver1Retired = driver1car.Retired;
        var isDriver2Retired = driver2car.Retired;
        
        m_driver1Feedback.gameObject.SetActive(!isDriver1Retired);
        m_driver1PitControls.gameObject.SetActive(!isDriver1Retired);
        m_driver1EngineMode.gameObject.SetActive(!isDriver1Retired);
        m_driver1PitStopButton.gameObject.SetActive(!isDriver1Retired);
        
        m_driver2Feedback.gameObject.SetActive(!isDriver2Retired);
        m_driver2PitControls.gameObject.SetActive(!isDriver2Retired);
        m_driver2EngineMode.gameObject.SetActive(!isDriver2Retired);
        m_driver2PitStopButton.gameObject.SetActive(!isDriver2Retired);
    }

    void UpdateWeather()
    {
        // The readouts are only refreshed while the weather widget is flagged visible.
        if (!m_weatherWidget.GetBool("Visible"))
        {
            return;
        }

        // Show time to next weather
        float timeToNextWeather = Mathf.Max(Game.Race.TimeToNextWeather, 0);
        int minutes = Mathf.FloorToInt(timeToNextWeather / 60f);
        int seconds = Mathf.FloorToInt(timeToNextWeather % 60f);
        m_weatherProgressBar.text = $"{minutes}:{seconds:D2}";
        
        m_temperature.text = string.Format(m_temperatureFormat, Game.Race.Temperature);
        // Track wetness is scaled to a rounded whole number before formatting, so 0.374 becomes
        // 37.
        m_wetness.text = string.Format(m_wetnessFormat, Mathf.RoundToInt(Game.Race.TrackWetness * 100f));
    }
    
    /// <summary>
    /// Waits at least one frame, then re-reads every forecast slot from Game.Race.
    /// </summary>
    IEnumerator UpdateNextWeather()
    {
        yield return new WaitForSeconds(0);
        
        for (int i = 0; i < m_nextWeathers.Length; ++i)
        {
            m_nextWeathers[i].Weather = Game.Race.GetWeather(i);
        }
    }
    
    /// <summary>
    /// The weather argument is ignored; the label always shows Game.Race.CurrentWeather(), coloured
    /// by the palette.
    /// </summary>
    void OnWeatherChanged(WeatherType weather){
        WeatherType currentWeather = Game.Race.CurrentWeather();

        // next weather is refreshed a moment later
        StartCoroutine(UpdateNextWeather());
        m_currentWeatherName.color = Game.Palette.WeatherColor(currentWeather);
        m_currentWeatherName.text = currentWeather.ToString();
        
        m_currentWeatherIndex = Game.Race.NumWeatherChanges;
    }

    /// <summary>
    /// The payload must be an object array holding the widget type at index 0 and the visibility
    /// flag at index 1.
    /// </summary>
    void OnToggleWidgetEvent(Enum enumvalue, object parameter)
    {
        object[] data = (object[])parameter;
        var widgetType = (EWidgetType)data[0];
        var trueOrFalse = (bool)data[1];

        ToggleWidget(widgetType, trueOrFalse);
    }

    /// <summary>
    /// Goes through every EWidgetType value, including NONE, which ToggleWidget ignores.
    /// </summary>
    void ToggleAllWidgets(bool isOn)
    {
        var widgets = (EWidgetType[])Enum.GetValues(typeof(EWidgetType));

        foreach (var w in widgets)
        {
            ToggleWidget(w, isOn);
        }
    }

    /// <summary>
    /// Visibility is driven only through each widget animator's "Visible" bool.
    /// </summary>
    void ToggleWidget(EWidgetType widgetType, bool isOn)
    {
        switch (widgetType)
        {
            case EWidgetType.Commentary:
                m_commentaryWidget.SetBool("Visible", isOn);
                break;
            case EWidgetType.WeatherWidget:
                m_weatherWidget.SetBool("Visible", isOn);
                break;
            case EWidgetType.SpeedControls:
                m_speedControlsWidget.SetBool("Visible", isOn);
                break;
            case EWidgetType.DriversWidgets:
                m_driversWidget.SetBool("Visible", isOn);
                break;
            case EWidgetType.PitControls:
                m_pitControlsWidget.SetBool("Visible", isOn);
                break;
            case EWidgetType.DriversFeedback:
                m_driversFeedbackWidget.SetBool("Visible", isOn);
                break;
            case EWidgetType.LeaderboardButton:
                m_leaderboardWidget.SetBool("Visible", isOn);
                break;
            case EWidgetType.GeneralRaceControls:
                m_generalRaceControls.SetBool("Visible", isOn);
                break;
        }
    }

    void OnRaceStarted()
    {
        ZalnoviaScreenManager.CloseOverlay(OverlayNames.CountdownOverlay);
    }
    
    /// <summary>
    /// The branches are checked in order. The practice race goes to winnings first. If
    /// FakeServer.Race is set, the race-finished screen opens. Otherwise it opens only when a
    /// session exists and is not Disconnected. With no session, or a disconnected one, the screen
    /// stays as it is.
    /// </summary>
    void OnRaceFinished()
    {
        SessionInfo s = Game.MatchMaking.GetSessionInfo();

        // if practice race, proceed to the winnings screen
        if (Game.FTUE.IsFTUEInPracticeRace)
        {
            Game.ScreenManager.CloseAllPopups();
            GoToScreen(ScreenNames.RaceWinningsScreen, null);
        }
        
        // if ftue and race finishes the server has not yet got the result so allow the user
        // to proceed to the race-finished screen, which will send the DNF
        else if (FakeServer.Race != null)
        {
            Game.ScreenManager.CloseAllPopups();
            GoToScreen(ScreenNames.RaceFinishedScreen, null);
        }
        
        // if race has finished we can also now proceed.
        else if (s != null && s.GetState() != SessionInfo.SessionConnectionState.Disconnected)
        {
            GoToScreen(ScreenNames.RaceFinishedScreen, null);
            Game.ScreenManager.CloseAllPopups();
        }
    }

    void OnHideCommentaryAndFeedback(Enum enumvalue, object payload)
    {
        m_uiCommentary.Hide();
        m_driver1Feedback.Hide();
        m_driver2Feedback.Hide();
    }
    
    /// <summary>
    /// Index 0 hides driver 1's feedback; any other index hides driver 2's.
    /// </summary>
    void OnHideDriverFeedback(Enum enumvalue, object payload)
    {
        int index = (int)payload;
        if (index == 0)
            m_driver1Feedback.Hide();
        else
            m_driver2Feedback.Hide();
    }
    
    void OnReceivedCommentary(Enum enumvalue, object payload)
    {
        // Commentary that arrives during the final lap is dropped.
        if (Game.Race.IsFinalLap)
            return;
        
        // The payload must be an object array holding the CommentaryComment at index 0 and its
        // text at index 1.
        object[] data = (object[])payload;
        CommentaryComment comment = (CommentaryComment)data[0];
        string commentStr = (string)data[1];
        
        m_uiCommentary.Display(comment, commentStr);
    }

	/// <summary>
	/// The payload must hold the DriverFeedback at index 0 and the driver index at index 1. Indexes
	/// other than 0 and 1 are ignored.
	/// </summary>
	void OnReceivedDriverFeedback(Enum enumvalue, object payload)
    {
        object[] data = (object[])payload;
        DriverFeedback comment = (DriverFeedback)data[0];
        int index = (int)data[1];

        if (index == 0)
        {
            m_driver1Feedback.DisplayFeedback(comment);
            m_driver1Feedback.Show();
        }

        if (index == 1)
        {
            m_driver2Feedback.DisplayFeedback(comment);
            m_driver2Feedback.Show();
        }
    }

    /// <summary>
    /// Both pit panels are closed before the ranking popup opens. TogglePitOptions does the reverse
    /// and closes the ranking popup when a panel opens.
    /// </summary>
    public void ShowLeaderboard()
    {
        // close the pit controls
        if (m_driver1PitControls.IsVisible)
        {
            m_driver1PitControls.Hide();
        }

        if (m_driver2PitControls.IsVisible)
        {
            m_driver2PitControls.Hide();
        }
        
        ZalnoviaScreenManager.OpenPopup(PopupNames.RankingPopup);
    }

    /// <summary>
    /// Switching is ignored when the tutorial forbids it or when the chosen car is retired.
    /// Otherwise a SwitchDriver event carries the index.
    /// </summary>
    public void SelectDriver(int driver)
    {
        if (!Game.FTUE.CanSwitchDrivers)
            return;
        
        // check if the user is trying to switch to a driver where the car is retired
        var car = Game.Race.Cars.GetLocalPlayerCar(driver);
        if (car.Retired)
        {
            return;
        }
        
        EventRouter.Global.RouteEvent(MultiplayerEventCode.SwitchDriver, driver);
    }
    
    /// <summary>
    /// The pit panel is shown even if SelectDriver declined the switch. Driver 0 opens panel 1, and
    /// any other value opens panel 2.
    /// </summary>
    public void OpenStrategyMenu(int driver)
    {
        // selecting the driver to adjust all the pill buttons for relevant views. 
        SelectDriver(driver);
        
        if (driver == 0)
        {
            m_driver1PitControls.Show();
            m_driver2PitControls.Hide();
        }
        else
        {
            m_driver1PitControls.Hide();
            m_driver2PitControls.Show();
        }
    }

    /// <summary>
    /// Only the chosen driver's panel is toggled; the other keeps its state. OpenPitStopMenu is
    /// routed whenever either panel ends up visible.
    /// </summary>
    public void TogglePitOptions(int driver)
    {
        if (!Game.FTUE.CanPit)
            return;

        
        if (driver == 0)
        {
            m_driver1PitControls.Toggle();
        }
        else
        {
            m_driver2PitControls.Toggle();
        }

        if (m_driver1PitControls.IsVisible || m_driver2PitControls.IsVisible)
        {
            EventRouter.Global.RouteEvent(MultiplayerEventCode.OpenPitStopMenu, driver);
            
            if (Game.ScreenManager.IsPopupOpen(PopupNames.RankingPopup))
            {
                ZalnoviaScreenManager.ClosePopup(PopupNames.RankingPopup);
            }
        }
    }
}

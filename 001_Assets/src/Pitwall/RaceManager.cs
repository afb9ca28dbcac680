/*
 * Keeps one race scene object reachable through static members, wiring it to the current race's
 * events when enabled and unwiring when disabled. Setup must run once the instance exists: it
 * finds the track components under this object, bakes the layout, hands the client track to the
 * race and caches the camera controller and ambient audio source. Server ticks then fade the
 * ambient sound toward a target volume that race start and finish change. Driver switches go
 * through the global event router, so removal of the selected car and manual selection take the
 * same path.
 */
using System;
using System.Collections.Generic;
using QuaroLia;
using UnityEngine;

public class RaceManager : MonoBehaviour
{	
	protected F1TrackData m_trackData;

    private Commentary m_commentary;
    private ClientTrack m_clientTrack;
    private AITrack m_track;
    private static RaceManager m_instance;

    private CameraController m_cameraController;
    private AudioSource m_raceAmbientSound;
    private float m_raceAudioTargetVolume;
    
    private List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();

    public static RaceManager Instance => m_instance;
    /// <summary>
    /// Null-safe, unlike TrackData, Track and ClientTrack, which read m_instance directly and throw
    /// when there is none.
    /// </summary>
    public static bool HasTrackData => m_instance != null && m_instance.m_trackData != null;

    public static F1TrackData TrackData
    {
	    get => m_instance.m_trackData;
	    set => m_instance.m_trackData = value;
    }
    public static AITrack Track => m_instance.m_track;
    public static ClientTrack ClientTrack => m_instance.m_clientTrack;

    public static CameraController CameraController => (m_instance == null) ? null : m_instance.m_cameraController;
    
    public static bool IsPaused { get => m_isPaused; set
    {
	    m_isPaused = value;
	    // Audio is only paused or resumed in Race mode; in other modes only the flag changes.
	    if (m_instance != null && Game.RaceMode == RaceMode.Race)
	    {
		    if (m_isPaused)
			    m_instance.StopRaceAudio();
		    else
			    m_instance.StartRaceAudio();
	    }
    } }
    private static bool m_isPaused;

    public static int SelectedDriverCurrentLap { 
		get
		{
			var playerCar = Game.Race.Cars.GetLocalPlayerCar(SelectedDriver);
			if (playerCar != null && TrackData != null)
				return Math.Min(playerCar.CurrentLap, TrackData.NumberOfLaps);
			return 0;
		} 
	}
    public static ClientCar SelectedPlayerCar => Game.Race.Cars.GetLocalPlayerCar(SelectedDriver);
    public static int SelectedDriver { get; private set; }
    
	private float lastRaceTime = 0;

    void OnEnable()
    {
	    // The first enabled instance claims the static slot; later ones still subscribe to race
	    // events but are not what the static members return.
	    if (m_instance == null)
		    m_instance = this;
	    
	    if (Game.Race == null)
		    throw new UnityException("Track has been loaded but Game.Race is null");
	    
        Game.Race.OnRaceFinished += RaceFinished;
	    Game.Race.OnCarHasFinishedLap += CarHasFinishedLap;
		Game.Race.OnCarRemovedFromTrack += CarRemovedFromTrack;
	    Game.Race.OnRaceStarted += StartRace;
		Game.Race.OnServerTick += OnServerTick;
	    
	    Game.Race.OnCarChangedTyres += OnCarChangedTyres;
	    Game.Race.OnCarChangedDrivingStyle += OnCarChangedDrivingStyle;

        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnSelectDriver, MultiplayerEventCode.SwitchDriver));
    }

    void OnDisable()
    {
	    m_eventSubscriptions.Clear();
	    
	    if (Game.Race != null)
	    {
		    Game.Race.OnRaceFinished -= RaceFinished;
		    Game.Race.OnCarHasFinishedLap -= CarHasFinishedLap;
		    Game.Race.OnCarRemovedFromTrack -= CarRemovedFromTrack;
		    Game.Race.OnRaceStarted -= StartRace;
		    Game.Race.OnServerTick -= OnServerTick;
		    
		    Game.Race.OnCarChangedTyres -= OnCarChangedTyres;
		    Game.Race.OnCarChangedDrivingStyle -= OnCarChangedDrivingStyle;
	    }
    }
    
    public static void OnCountdownComplete()
    {
    }

	private void StartRaceAudio()
	{
		if (m_raceAmbientSound)
		{
			m_raceAmbientSound.volume = 0.001f;
			m_raceAudioTargetVolume = 0.2f;
			m_raceAmbientSound.Play();
		}
	}
	
	private void RestartRaceAudio()
	{
		if (m_raceAmbientSound)
		{
			m_raceAmbientSound.time = 0;
			StartRaceAudio();
		}
	}

	private void UpdateRaceAudio(float dt)
	{
		if (m_raceAmbientSound && m_raceAmbientSound.isPlaying)
		{
			if (m_raceAmbientSound.volume < m_raceAudioTargetVolume)
				m_raceAmbientSound.volume = Mathf.Min(m_raceAmbientSound.volume + dt, m_raceAudioTargetVolume);
			else if (m_raceAmbientSound.volume > m_raceAudioTargetVolume)
				m_raceAmbientSound.volume = Mathf.Max(m_raceAmbientSound.volume - dt, m_raceAudioTargetVolume);
		}
	}

	public void StopRaceAudio()
	{
		if (m_raceAmbientSound)
			m_raceAmbientSound.Pause();
	}
    
	public static bool HasInstance => m_instance != null;
	
	public static void DestroyInstance()
	{
		if (m_instance != null)
			DestroyImmediate(m_instance.gameObject);
	}

	private void OnDestroy()
	{
		// Only the registered instance clears the slot, so destroying a second copy leaves the
		// active one reachable.
		if (m_instance == this)
			m_instance = null;
	}

	public void OnServerTick(QuaroLia.Messages.ServerTick msg)
	{
		float dt = msg.RaceTime - lastRaceTime;
		UpdateRaceAudio(dt);
		lastRaceTime = msg.RaceTime;
	}
	
	public static void Setup()
    {
	    m_instance.SetupInternal();
    }
	
    private void SetupInternal()
    {
	    m_track = GetComponentInChildren<AITrack>();
	    m_clientTrack = GetComponentInChildren<ClientTrack>();
	    
	    m_track.layout.Bake();
	    m_track.ApplyCustomSplines();
		
	    Game.Race.OnTrackLoaded(m_clientTrack);
		
	    m_cameraController = GetComponentInChildren<CameraController>();
	    // The audio source stays unset until this runs, and the audio methods test for it, so they
	    // do nothing before Setup.
	    m_raceAmbientSound = GetComponentInChildren<AudioSource>();
    }

    private void OnSelectDriver(Enum enumvalue, object parameter)
    {
	    var newSelectedDriver = (int)parameter;

	    // Selecting the already selected driver does nothing; the camera only follows the switch
	    // in Race and Qualifying modes.
	    if (newSelectedDriver != SelectedDriver)
	    {
		    SelectedDriver = newSelectedDriver;

		    if (Game.RaceMode == RaceMode.Race || Game.RaceMode == RaceMode.Qualifying)
		    {
			    // During the race, when switching drivers, switch the interior camera to the new driver
			    var newPlayerCar = Game.Race.Cars.GetLocalPlayerCar(SelectedDriver);
			    CameraController.OnSwitchDrivers(newPlayerCar);
		    }
	    }
    }

    private void OnCarChangedTyres(ClientCar car, ETyreType previousTyres, ETyreType newTyres)
    {
	    if (car.IsLocalPlayer)
	    {
		    PlayerStat_NumPitStops += 1;
	    }
    }

    private void OnCarChangedDrivingStyle(ClientCar car, EDrivingStyle previousStyle, EDrivingStyle newStyle)
    {
	    if (car.IsLocalPlayer)
	    {
		    PlayerStat_NumStrategyChanges += 1;
	    }
    }
    
    private void CarRemovedFromTrack(ClientCar car)
    {
	    bool isSelectedDriverCar = (car == SelectedPlayerCar);
	    
	    if (isSelectedDriverCar)
	    {
		    // Drivers are indexed 0 and 1, so 1 - index is the other local car; the switch is
		    // routed as a SwitchDriver event, which OnSelectDriver receives, and nothing happens
		    // when that car has also retired.
		    ClientCar otherDriverCar = Game.Race.Cars.GetLocalPlayerCar(1 - car.DriverIndex);
		    if (!otherDriverCar.Retired)
		    {
			    // Switch to other car
			    EventRouter.Global.RouteEvent(MultiplayerEventCode.SwitchDriver, otherDriverCar.DriverIndex);
		    }
	    }
    }

    private void StartRace()
    {
		RestartRaceAudio();

	    // Counters are reset at each race start; NumAdviceTaken is only reset here, while the
	    // others are incremented by the tyre and driving-style handlers for the local player.
	    PlayerStat_NumAdviceTaken = 0;
	    PlayerStat_NumPitStops = 0;
	    PlayerStat_NumStrategyChanges = 0;

	    AnalyticsCollector.Get.RaceStarted();
	    
	    EventRouter.Global.RouteEvent(MultiplayerEventCode.RaceStarted);
    }

    public static ClientCar GetSelectedCar()
    {
	    return Game.Race?.Cars.GetLocalPlayerCar(SelectedDriver);
    }

    private static void CarHasFinishedLap(int carIndex)
    {
        var car = Game.Race.Cars.GetCar(carIndex);
	    // Only in Race mode, and only once the car has finished the race, the driver's feedback is
	    // hidden and DriverFinished is routed with the driver index and final rank.
	    if (Game.RaceMode == RaceMode.Race && car.FinishedRace)
	    {
            EventRouter.Global.RouteEvent(MultiplayerEventCode.HideDriverFeedback, car.DriverIndex);
            EventRouter.Global.RouteEvent(F1EventCode.DriverFinished, new object[] { car.DriverIndex, car.RaceRank });
	    }
    }
    
    private static void RaceFinished()
    {
	    if (m_instance.m_raceAmbientSound)
	    {
		    // Lowers the target rather than stopping, so following server ticks fade the ambient
		    // sound down to 0.05.
		    m_instance.m_raceAudioTargetVolume = 0.05f;
	    }
    }

    #region Player Stats for Analytics
    public static int PlayerStat_NumAdviceTaken { get; set; }
    public static int PlayerStat_NumStrategyChanges { get; set; }
    public static int PlayerStat_NumPitStops { get; set; }    
    #endregion
}

using System.Collections.Generic;
using F1ECarType = QuaroLia.ECarType;
using F1Team = QuaroLia.Team;
using F1TeamSetup = QuaroLia.Messages.RaceReady.TeamSetup;
using TeamSetup = QuaroLia.Messages.RaceReady.TeamSetup;
using F1RaceMode = QuaroLia.RaceMode;
using F1TrackLayout = QuaroLia.TrackLayout;
using UnityEngine;
using System;

/// <summary>
/// Handles per race client logic for the track and its entities i.e. cars, finish line etc.
/// </summary>
public class ClientTrack : MonoBehaviour {
    [SerializeField] private CameraController m_cameraController;

    [SerializeField] private GameObject m_spatialAudioClips;

    /// <summary> track layout for this race </summary>
    public F1TrackLayout Layout { get; private set; }
    /// <summary> Wrapper to touch the game's camera </summary>
    public CameraController CameraController {
        get { return m_cameraController; }
    }
    
    //References
    [Header("Meshes")]
    [SerializeField] private MeshRenderer m_trackRenderer;
    public MeshRenderer TrackRenderer { get => m_trackRenderer; set => m_trackRenderer = value; }
    [SerializeField] private MeshRenderer[] m_qualifyingRenderers = new MeshRenderer[0];
    public MeshRenderer[] QualifyingRenderers { get => m_qualifyingRenderers; set => m_qualifyingRenderers = value; }
    [SerializeField] private MeshRenderer m_landscapeRenderer;

    [SerializeField] private MeshRenderer m_finishLineRenderer;

    [Header("Prefabs")]
    [SerializeField] private GameObject m_prefabAudio;
    
    //Trackdata   
    protected List<ClientCar> m_carControllers = new List<ClientCar>();    
    public int NumCars
    {
        get { return m_carControllers.Count; }
    }

    public Transform FinishLine => m_finishLineRenderer ? m_finishLineRenderer.transform : null;

    //Material
    Material skyMat;

    Material m_trackMat;
    Material m_landscapeMat;

    /// <summary>
    /// The degree to which the weather is rubbing off on the visuals.
    /// </summary>
    float m_gloom = 0;

    private ParticleSystem m_rainFalling, m_rainOnLens;

    private Material m_finishLineMat;
    private Color m_finishLineColor;
    /// <summary>
    /// Throws if no AITrack is found among the children, because Layout is read straight from it.
    /// </summary>
    private void Awake() {
        Layout = GetComponentInChildren<AITrack>().layout;
        Layout.CacheSpanData();

        ToggleSpatialAudio(false);

        Instantiate(m_prefabAudio, transform);
        Game.Race.OnRaceStarted += OnRaceStarted;

        // set up finish line material, copy original color at this point to know what colour to lerp from on finish
        if(m_finishLineRenderer) {
            // A copy, so flashing never alters the shared asset. The original colour is captured
            // before any flashing, as the lerp start.
            m_finishLineMat = new Material(m_finishLineRenderer.sharedMaterial);
            m_finishLineRenderer.material = m_finishLineMat;
            m_finishLineColor = m_finishLineMat.color;
        }
    }

    void OnRaceStarted() {
        ToggleSpatialAudio(true);
    }

    private void ToggleSpatialAudio(bool isActive) {
        if(m_spatialAudioClips != null) {
            m_spatialAudioClips.SetActive(isActive);
        }
    }

    private void Update() {
        if(Game.RaceMode == F1RaceMode.Race || Game.RaceMode == F1RaceMode.Qualifying) {
            // Weather maps to gloom in quarter steps from 0 to 1; unlisted types count as 0.
            // Outside race and qualifying, m_gloom keeps its last value.
            float gloom = 0f;
            switch (Game.Race.CurrentWeather()) {
                case WeatherType.Sunny: break;
                case WeatherType.PartlyCloudy: gloom = 0.25f; break;
                case WeatherType.Cloudy: gloom = 0.5f; break;
                case WeatherType.LightRain: gloom = 0.75f; break;
                case WeatherType.HeavyRain: gloom = 1f; break;
                default: break;
            }
            // Unscaled time keeps the easing steady under slow motion. At 60 fps each frame closes
            // about 1/60 of the gap, and Mathf.Lerp clamps, so a frame of 1 or more jumps straight
            // to the target.
            m_gloom = Mathf.Lerp(m_gloom, gloom, Time.unscaledDeltaTime);
        }
    }

    /// <summary>
    /// Called periodically as the finish line blinks green.
    /// </summary>
    /// <param name="t">Time since the rule took effect.</param>
    public void FlashFinishLine(float t) {
        // Lerp between the original colour and white based on the time since the start of the rule.
        m_finishLineMat.color = Color.Lerp(m_finishLineColor, Color.white, t / F1GameRules.Rules.SlowMoFinishInterval);
    }

    void TintSkyBox(float gloom) {
        // Copies the skybox once and installs the copy, so the edits below never touch the shared
        // asset. At gloom 0.5, exposure is 0.65 and the tint is half of 94 grey.
        if (skyMat == null) {
            skyMat = new Material(RenderSettings.skybox);
            skyMat.name = "Skybox Instance";
            RenderSettings.skybox = skyMat;
        }
        RenderSettings.skybox.SetFloat("_Exposure", Mathf.Lerp(1f, 0.3f, gloom));
        RenderSettings.skybox.SetColor("_SkyTint", Color.Lerp(new Color32(94, 94, 94, 255), new Color32(0, 0, 0, 255), gloom));
    }
    
    /// <summary>
    /// Destroy all cars currently spawned.
    /// </summary>
    public void DestroyCars()
    {
        foreach( ClientCar car in m_carControllers )
        {
            Destroy( car.gameObject );
        }

        // Destroy is deferred to the end of the frame, but the list is cleared now, so indices
        // from RegisterController start at 0 again.
        m_carControllers.Clear();
    }

    /// <summary>
    /// Spawn cars, this is called on client to set up remote and local cars for race. 
    /// </summary>    
    public ClientCar[] SpawnCarsOnClient(F1TeamSetup[] teams, QuaroLia.GameRules rules, int playerTeamIndex, int rivalTeamIndex) {
        var cars = new List<ClientCar>();

        // Spawn the safety car
        var safetyCarSetup = new TeamSetup {
            TeamEnum = F1Team.Safety,
            TeamIndex = -1,
            Type = F1ECarType.SafetyCar,
        };
        // Spawned first, so on an empty list the safety car gets controller index 0.
        cars.Add(SpawnCar(safetyCarSetup, rules, 0, false));

        // Get list of the teams pulled from setup info that server generated
        for(int i = 0; i < teams.Length; i++) {
            // Two cars per team, except a team whose TeamEnum is Safety, which gets one.
            for(int d = 0; d < 2; d++) {
                var car = SpawnCar(teams[i], rules, d, i == Game.Race.PlayerTeamIndex);
                if(rivalTeamIndex >= 0 && car.TeamIndex == rivalTeamIndex) {
                    car.IsRival = true;
                    if (Game.FTUE.IsFTUEInPracticeRace) {
                        // Really don't want it spawning all the effects and stuff, so it just won't even spawn
                        car.gameObject.SetActive(false);
                    }
                }
                cars.Add(car);

                if(teams[i].TeamEnum == F1Team.Safety) {
                    break;
                }
            }
        }

        return cars.ToArray();
    }

    public ClientCar SpawnCar(F1TeamSetup teamSetup, QuaroLia.GameRules rules, int driverIndex, bool isLocalPlayer = false) {
        bool isSafetyCar = teamSetup.TeamEnum == F1Team.Safety;

        var prefab = isSafetyCar ? Game.SafetyCarPrefab : Game.CarPrefab;
        ClientCar controller = Instantiate(prefab, Game.CarsSpawnParent);

        // Registered before Init, because Init takes the returned index.
        int controllerIndex = RegisterController(controller);

        // Set up driver
        if(!isSafetyCar) {
            string driverGUID = teamSetup.DriverGUIDs[driverIndex].ToString();
            DriverCard driverCard;
            // The all-f and all-e GUIDs build a local driver from the max or min loadout instead
            // of asking the card manager.
            if( driverGUID == "ffffffff-ffff-ffff-ffff-ffffffffffff" ) {
                var maxStats = QuaroLia.CarStats.MaxLoadout();
                var driverStats = maxStats.m_driver1;
                driverCard = new DriverCard("5ba100ef-4929-4e49-8d10-759a92b4e212", "Max Driver", "Max", 1, 0, Rarity.Epic, 0, "IconHelmet_24_002",
                    driverStats.Overtaking, driverStats.Blocking, driverStats.Smoothness, driverStats.FuelUse, driverStats.TyreUse, driverStats.WetnessAbility, 0);
            }
            else if( driverGUID == "eeeeeeee-eeee-eeee-eeee-eeeeeeeeeeee" ) {
                var driverStats = QuaroLia.CarStats.MinLoadout().m_driver1;
                driverCard = new DriverCard("5ba100ef-4929-4e49-8d10-759a92b4e212", "Min Driver", "Min", 1, 0, Rarity.Epic, 0, "IconHelmet_24_001",
                    driverStats.Overtaking, driverStats.Blocking, driverStats.Smoothness, driverStats.FuelUse, driverStats.TyreUse, driverStats.WetnessAbility, 0);
            }
            else {
                driverCard = Game.CardManager.GetDriverCard(driverGUID, 1); 
            }

            controller.SetDriver( driverCard );
        }

        controller.Init(rules, Layout, controllerIndex, driverIndex, teamSetup.TeamIndex, teamSetup.TeamEnum, teamSetup.Type, isLocalPlayer);
        if (Game.FTUE.IsFTUEInPracticeRace && controller.IsRival) {
            // Really don't want it spawning all the effects and stuff, so it just won't even spawn
            controller.gameObject.SetActive(false);
        }
        return controller;
    }

    /// <summary>
    /// Returns the car's position in the list, which is valid until DestroyCars clears it.
    /// </summary>
    public int RegisterController(ClientCar controller) {
        m_carControllers.Add(controller);
        return m_carControllers.Count - 1;
    }
}

/*
 * Builds and switches the race's Cinemachine cameras. PrepareCameras instantiates a brain and
 * every virtual camera once, points them at a shared follow target, and leaves only the aerial
 * camera active; OnSwitchDrivers moves that target under a car. Events from Game.Race and the
 * global EventRouter, subscribed in OnEnable and released in OnDestroy, trigger preparation and
 * the start and reset shots. Every switch goes through switchCamera. Once the race starts, Update
 * picks the finish, pit or aerial camera from the selected car's state, while taps toggle the
 * whole-track view or cycle cameras in footage capture mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using QuaroLia;

public class CameraController : MonoBehaviour {

    private const float k_raceStartCameraTime = 4f;

    #region Private Serialised Fields

    [SerializeField]
    private CinemachineBrain m_raceCameraPrefab;
    [SerializeField]
    private CarFocusShot m_startingFocusShotPrefab1;
    [SerializeField]
    private CarFocusShot m_startingFocusShotPrefab2;
    [SerializeField]
    private FTUECarFocusShot m_startingFTUEFocusShotPrefab;

    [Header("Prefabs - Specific Race Cameras")]
    [Tooltip("The race's default Aerial camera")]
    [SerializeField]
    private CinemachineVirtualCameraBase m_aerialCameraPrefab;
    [Tooltip("Camera(s) for the beginning of the race")]
    [SerializeField]
    private CinemachineVirtualCameraBase m_raceStartCameraPrefab;
    [Tooltip("The \"Track Overview\" Camera - showing the entire track from above")]
    [SerializeField]
    private CinemachineVirtualCameraBase m_entireTrackCameraPrefab;
    [Tooltip("Camera to show when the race is over")]
    [SerializeField]
    private CinemachineVirtualCameraBase m_raceFinishCameraPrefab;
    [Tooltip("Camera for when the selected car is in the pit lane")]
    [SerializeField]
    private CinemachineVirtualCameraBase m_pitStopCameraPrefab;
    [Tooltip("Track Diagram camera - used during Qualifying only")]
    [SerializeField]
    private Camera m_trackDiagramCameraPrefab;

    [Header("Prefabs - Cinematic Cameras (Marketing and Replay)")]
    [Tooltip("These cameras will stay fixed in place while looking at the selected car")]
    [SerializeField]
    private CinemachineVirtualCameraBase[] m_cinematicFixedCameraPrefabs;
    [Tooltip("These cameras will look at and follow the selected car")]
    [SerializeField]
    private CinemachineVirtualCameraBase[] m_cinematicFollowCameraPrefabs;

    #endregion

    public Action OnReady;

    /// <summary>
    /// Reads false and ignores writes until PrepareCameras has found the brain's Camera.
    /// </summary>
    public bool CameraEnabled {
        get {
            if (m_camera == null) {
                return false;
            }
            return m_camera.enabled;
        }
        set {
            if (m_camera != null) {
                m_camera.enabled = value;
            }
        }
    }

    public bool TouchDisabled { get; set; }

    public bool IsEntireTrackCameraActive { get; protected set; }

    private Camera m_camera;
    private Camera m_trackDiagramCamera;

    private CinemachineVirtualCameraBase m_currentCamera; // Do not set directly, use switchCamera()
    private CinemachineVirtualCameraBase m_aerialCamera;

    private CinemachineVirtualCameraBase m_entireTrackCamera;

    // MP and Finish
    private CinemachineVirtualCameraBase m_raceFinishCamera;

    // MP and Starts
    private CinemachineVirtualCameraBase m_raceStartCamera;
    private CinemachineVirtualCameraBase m_pitStopCamera;

    // Singleplayer
    private CarFocusShot m_startingFocusShotInstance;
    private FTUECarFocusShot ftueFocusShot;
    private CameraTouch m_touch;

    /// <summary>
    /// Holds the EventRouter subscriptions made in OnEnable so that OnDestroy can dispose them.
    /// </summary>
    private List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();

    /// <summary>
    /// Set by OnRaceStarted. Until then, Update only drives touch input and never changes cameras.
    /// </summary>
    private bool m_didRaceStart;

    private bool m_didCreateCameras;

    #region Footage Capture Mode

    private bool m_footageCaptureMode = false;
    private int m_footageCaptureOverrideIndex = 0;

    #endregion

    private Transform m_cameraFollowTarget;
    /// <summary>
    /// Filled once in PrepareCameras; footage capture mode cycles through it by index.
    /// </summary>
    private CinemachineVirtualCamera[] m_allCameras;
    private CinemachineBrain m_brain;

    public CinemachineVirtualCameraBase EntireTrackCamera => m_entireTrackCamera;
    public CinemachineVirtualCameraBase PitLaneCamera => m_pitStopCamera;
    public CameraTouch TouchCamera => m_touch;

    #region Unity Events

    private void OnEnable() {
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnTrackSet, F1EventCode.TrackSet));
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnResultsFinished, MultiplayerEventCode.ResultsFinished));

        Game.Race.OnQualifyingFinished += OnQualifyingFinished;
        Game.Race.OnRaceStarted += OnRaceStarted;
        Game.Race.OnRaceCountDown += OnCountdown;
    }

    private void OnDestroy() {
        foreach(var subscription in m_eventSubscriptions) {
            subscription.Dispose();
        }
        m_eventSubscriptions.Clear();

        // Handlers are removed only while Game.Race is still set.
        if (Game.Race != null) {
            Game.Race.OnQualifyingFinished -= OnQualifyingFinished;
            Game.Race.OnRaceStarted -= OnRaceStarted;
            Game.Race.OnRaceCountDown -= OnCountdown;
        }
    }

    #endregion

    #region Event Handling

    // Called when the Camera Controller can start rendering
    private void PrepareCameras() {
        // Cameras are built at most once. Later calls, including those from FTUEFocusShot and
        // FakeStartRace, return here.
        if (m_didCreateCameras) {
            return;
        }

        // This GameObject has a RaceCarFollowTarget script attached, so the race's main camera(s) can follow it instead of the FOLLOWED car
        m_cameraFollowTarget = new GameObject("Camera Follow Target").transform;
        m_cameraFollowTarget.gameObject.AddComponent<RaceCarFollowTarget>();
        // The AudioListener sits on the follow target, so once the target is parented to a car,
        // audio is heard from that car's position.
        m_cameraFollowTarget.gameObject.AddComponent<AudioListener>();

        // Each prefab is instantiated under this transform, keeping its world position.
        m_brain = Instantiate(m_raceCameraPrefab, this.transform, true);

        m_aerialCamera = Instantiate(m_aerialCameraPrefab, this.transform, true);
        m_entireTrackCamera = Instantiate(m_entireTrackCameraPrefab, this.transform, true);
        m_raceFinishCamera = Instantiate(m_raceFinishCameraPrefab, this.transform, true);
        m_pitStopCamera = Instantiate(m_pitStopCameraPrefab, this.transform, true);
        m_trackDiagramCamera = Instantiate(m_trackDiagramCameraPrefab, this.transform, true);

        // The race-start camera is optional; without it, OnRaceStarted goes straight to the aerial
        // camera.
        if (m_raceStartCameraPrefab) {
            m_raceStartCamera = Instantiate(m_raceStartCameraPrefab, this.transform, true);
        }

        // Setup each virtual camera's Follow and LookAt
        // Aerial (Rotate/Touch) camera
        m_aerialCamera.Follow = m_cameraFollowTarget;
        m_aerialCamera.LookAt = m_cameraFollowTarget;
        // Race Finish
        m_raceFinishCamera.LookAt = m_cameraFollowTarget;
        // Pitstop
        m_pitStopCamera.LookAt = m_cameraFollowTarget;

        // The follow cinematic cameras
        foreach (var cinematicFollow in m_cinematicFollowCameraPrefabs) {
            var follow = Instantiate(cinematicFollow, this.transform, true);
            follow.Follow = m_cameraFollowTarget;
            follow.LookAt = m_cameraFollowTarget;
        }
        // The fixed cinematic cameras
        foreach (var cinematicFixed in m_cinematicFixedCameraPrefabs) {
            var fixedCam = Instantiate(cinematicFixed, this.transform, true);
            fixedCam.LookAt = m_cameraFollowTarget;
        }

        m_camera = m_brain.GetComponent<Camera>();
        m_touch = m_aerialCamera.GetComponent<CameraTouch>();

        // Cache all the cameras together so that all of the cameras can be switched off at once
        m_allCameras = GetComponentsInChildren<CinemachineVirtualCamera>(true);

        // m_allCameras is gathered after every Instantiate, so it includes the cinematic cameras.
        // Its true argument also collects inactive cameras, though only CinemachineVirtualCamera
        // components are found. When the brain has a second Camera beneath it, that camera is
        // given the whole-track camera's field of view.
        var allCameraComponents = m_brain.GetComponentsInChildren<Camera>();

        // Track diagram camera
        if (allCameraComponents.Length > 1) {
            if (m_entireTrackCamera is CinemachineVirtualCamera entireTrackVirtualCamera) {
                allCameraComponents[1].fieldOfView = entireTrackVirtualCamera.m_Lens.FieldOfView;
            }
        }
        ToggleTrackDiagramCamera(false);
                
        // All virtual cameras start inactive, so only the activation in switchCamera decides which
        // one is live.
        foreach (var camera in m_allCameras) {
            camera.gameObject.SetActive(false);
        }

        // The flag is set before OnReady fires, so a handler that calls back into preparation
        // returns early.
        m_didCreateCameras = true;

        SwitchToAerialCamera();

        OnReady?.Invoke();

    }

    public void ToggleTrackDiagramCamera(bool isVisible) {
        if (m_trackDiagramCamera != null) {
            m_trackDiagramCamera.gameObject.SetActive(isVisible);
        }
    }

    private void OnQualifyingFinished() {
        // During an FTUE practice race, preparation is skipped here and left to other callers such
        // as FTUEFocusShot or FakeStartRace.
        if(!Game.FTUE.IsFTUEInPracticeRace) {
            PrepareCameras();
            
            FocusOnSelectedCar(); // doing this to fix FTUE, cameras might not be switched to another drivers
        }

        // Moved TouchCamera to OnQuali to fix issues in MP where wobble would focus on
        // track transform instead of car if the player started zoomed in or camera sat
        // on previous race and was zoomed in
        if (m_touch) {
            m_touch.Restart();
        }
    }

    private void OnRaceStarted() {
        m_didRaceStart = true;

        if(!Game.FTUE.IsFTUEInPracticeRace) {
            FocusOnSelectedCar();

            // The race-start shot holds for four seconds before the coroutine hands back to the
            // aerial camera.
            if (m_raceStartCamera != null) {
                switchCamera(m_raceStartCamera);
                StartCoroutine(SwitchToAerial(4.0f));
            }
            else {
                SwitchToAerialCamera();
            }
        }
    }

    public void FocusOnSelectedCar() {
        OnSwitchDrivers(RaceManager.GetSelectedCar());
    }

    public void SwitchToAerialCamera() {
        switchCamera(m_aerialCamera);
    }

    private IEnumerator SwitchToAerial(float timer) {
        yield return new WaitForSeconds(timer);
        SwitchToAerialCamera();
    }
    #endregion

    #region Event Handling
    /// <summary>
    /// switchCamera ignores a null camera or a missing brain. These handlers therefore do nothing
    /// before PrepareCameras runs, or when no race-start camera exists.
    /// </summary>
    private void OnResultsFinished(Enum enumvalue, object parameter) {
        switchCamera(m_raceStartCamera);
    }

    private void OnTrackSet(Enum enumvalue, object parameter) {
        switchCamera(m_raceStartCamera);
    }

    private void OnCountdown(int count) {

    }

    public void FTUEFocusShot() {
        PrepareCameras();
        ftueFocusShot = Instantiate(m_startingFTUEFocusShotPrefab);
        ftueFocusShot.FocusOnCars();
        switchCamera(ftueFocusShot.m_camera);
    }

    /// <summary>
    /// Destroys the shot object created by FTUEFocusShot, so that call must come first. The follow
    /// target is also returned to the selected car.
    /// </summary>
    public void FTUEResumeCameras() {
        OnSwitchDrivers(RaceManager.GetSelectedCar());
        SwitchToAerialCamera();
        Destroy(ftueFocusShot.gameObject);
    }

    public void FocusShot(int driverIndex) {
        // The rival car is tried first, and the local player's car is used when none is found.
        // Index 0 uses the first prefab and any other index uses the second.
        ClientCar c = Game.Race.Cars.GetRivalCar(driverIndex) ?? Game.Race.Cars.GetLocalPlayerCar(driverIndex);
        CarFocusShot prefab = driverIndex == 0 ? m_startingFocusShotPrefab1 : m_startingFocusShotPrefab2;

        // DestroyImmediate removes the previous shot at once, so only one focus-shot instance
        // exists.
        if (m_startingFocusShotInstance != null) {
            DestroyImmediate(m_startingFocusShotInstance.gameObject);
        }
        m_startingFocusShotInstance = Instantiate(prefab);
        m_startingFocusShotInstance.gameObject.SetActive(true);

        m_startingFocusShotInstance.FocusOn(c);

        switchCamera(m_startingFocusShotInstance.m_camera);
    }

    // For Race Summary cinematics
    public void SetCameras(CinemachineVirtualCameraBase entireTrack, CinemachineVirtualCameraBase finishLine, CinemachineVirtualCameraBase pitStop, Camera diagram) {
        // Only the prefab fields change. Since PrepareCameras builds cameras once, these take
        // effect only if set before it first runs.
        m_entireTrackCameraPrefab = entireTrack;
        m_raceFinishCameraPrefab = finishLine;
        m_pitStopCameraPrefab = pitStop;
        m_trackDiagramCameraPrefab = diagram;
    }

    public void FakeStartRace() {
        PrepareCameras();
        OnRaceStarted();
        SwitchToAerialCamera();
    }

    public void ToggleFootageCaptureMode() {
        m_footageCaptureMode = !m_footageCaptureMode;
    }

    #endregion

    #region Touch
    public void OnTapScreen() {
        if (ZalnoviaSingleton<DebugPanel>.Exists && DebugPanel.IsOpen) {
            return;
        }

        // RaceMode is compared by order, so taps before Qualifying are ignored.
        if (Game.RaceMode < RaceMode.Qualifying) {
            return;
        }

        if (m_footageCaptureMode) {
            // Switch to the next camera (no matter what, in case the current camera or the next camera is bugged
            m_footageCaptureOverrideIndex++;
            // The index advances before use, so the first tap shows camera 1. With 6 cameras the
            // taps run 1, 2, …, 5, 0.
            if (m_footageCaptureOverrideIndex == m_allCameras.Length) {
                m_footageCaptureOverrideIndex = 0;
            }

            CinemachineVirtualCamera camera = m_allCameras[m_footageCaptureOverrideIndex];
            Debug.LogFormat("Switch to camera {0} : {1}", m_footageCaptureOverrideIndex, camera.name);
            switchCamera(camera);
        }
        else if (IsEntireTrackCameraActive) {
            SwitchToAerialCamera();
            EventRouter.Global.RouteEvent(MultiplayerEventCode.PlayerToggledCamera);
        }
        else {
            switchCamera(m_entireTrackCamera);
            EventRouter.Global.RouteEvent(MultiplayerEventCode.PlayerToggledCamera);
        }
    }
    #endregion

    #region Switching Cameras

    private void switchCamera(CinemachineVirtualCameraBase newCamera) {
        if (newCamera != null && m_brain != null) {
            // The old camera is deactivated first. The new one is toggled off and on so it is
            // freshly activated even when it is already current.
            if (m_currentCamera != null) {
                m_currentCamera.VirtualCameraGameObject.SetActive(false);
            }
            newCamera.VirtualCameraGameObject.SetActive(false); // HACK: teleports
            newCamera.VirtualCameraGameObject.SetActive(true);

            m_currentCamera = newCamera;
            // This is the only place in this class where IsEntireTrackCameraActive changes.
            IsEntireTrackCameraActive = (m_currentCamera == m_entireTrackCamera);
        }
    }

    public void OnSwitchDrivers(ClientCar car) {
        if (car != null && m_cameraFollowTarget != null) {
            // Reparenting with a zero local position pins the follow target, and so every camera
            // aimed at it, to the car's origin.
            m_cameraFollowTarget.SetParent(car.transform);
            m_cameraFollowTarget.localPosition = Vector3.zero;
        }
        else {
            Debug.LogWarning("Trying to focus on NULL car");
        }
    }

    #endregion

    #region Unity Repeating Methods
    void Update() {
        if (m_touch) {
            // Touch input updates every frame, even before the race starts.
            m_touch.GameUpdate(false);
        }

        if (!m_didRaceStart) {
            return;
        }

        ClientCar car = RaceManager.HasInstance ? RaceManager.GetSelectedCar() : null;
        // With no selected car, or no RaceManager, the finish camera is shown unless the player
        // has chosen the whole-track view.
        if(car == null) {
            if (m_currentCamera != m_raceFinishCamera && !IsEntireTrackCameraActive)
                switchCamera(m_raceFinishCamera);
            return;
        }

        if (car.FinishedRace) {
            if (m_currentCamera != m_raceFinishCamera && !IsEntireTrackCameraActive)
                switchCamera(m_raceFinishCamera);
        }
        else if (car.InPitLane) {
            if (m_currentCamera != m_pitStopCamera && !IsEntireTrackCameraActive) {
                switchCamera(m_pitStopCamera);
            }
        }
        else {
            // Only the pit and finish cameras are replaced once the car is back racing. The
            // whole-track view, race-start shot and cinematic cameras stay.
            if (m_currentCamera == m_pitStopCamera || m_currentCamera == m_raceFinishCamera) {
                SwitchToAerialCamera();
            }
        }
    }
    #endregion
}

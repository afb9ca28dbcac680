/*
 * Runs the qualifying camera sequence over the track using Cinemachine. StartSequence picks up the
 * two local player cars and two rivals, spreads the all-cars target group evenly over those
 * present, places sector markers and a centre-of-track target from the race's layout, fires the
 * animator's Start trigger and only then reports the player ready. While active, each frame moves
 * the leading-car marker to whichever car has the greatest lap progress and pushes the shared
 * QualifyingCarsProgress value onto each car present. Toggle switches the object, the active flag
 * and the cars' qualifying trails together.
 */
using System.Linq;
using Cinemachine;
using QuaroLia;
using UnityEngine;

[ExecuteInEditMode]
public class QualifyingCameraManager : MonoBehaviour
{
    public enum EState
    {
        Idle,
        TrackOverview,
        FlyingLap,
        StartLine,
        StartSector2,
        StartSector3,
        FinishLine
    }

    public Camera Camera => m_qualifyCamera;
    public bool IsActive { get; protected set; }
    public EState CurrentState { get; protected set; }

    [SerializeField] private Camera m_qualifyCamera;
    [SerializeField] private ZalnoviaImage m_transitionFlash;
    [SerializeField] private Animator m_mainAnimator;

    [Header("Track Markers")]
    [SerializeField] private Transform m_leadingCar;
    [SerializeField] private Transform m_startFinishLine;
    [SerializeField] private Transform m_startSector2;
    [SerializeField] private Transform m_startSector3;
    [SerializeField] private Transform m_entireTrackTarget;
    [SerializeField] private CinemachineTargetGroup m_allCars;

    public float QualifyingCarsProgress; // normalised position along the track
    
    private ClientCar m_currentLeadingCar;
    
    private ClientCar m_playerCar0;
    private ClientCar m_playerCar1;
    private ClientCar m_rivalCar0;
    private ClientCar m_rivalCar1;

    private CinemachineVirtualCamera[] m_allCameras;

    private void Update()
    {
        if (IsActive)
        {
            m_currentLeadingCar = GetLeadingCar();
            AlignLeadingCar(m_currentLeadingCar);
            UpdateCarsProgressAlongTrack();
        }
    }

    private void UpdateCarsProgressAlongTrack()
    {
        if (IsActive)
        {
            m_playerCar0?.SetTrackDistanceNormalised(QualifyingCarsProgress);
            m_playerCar1?.SetTrackDistanceNormalised(QualifyingCarsProgress);
            m_rivalCar0?.SetTrackDistanceNormalised(QualifyingCarsProgress);
            m_rivalCar1?.SetTrackDistanceNormalised(QualifyingCarsProgress);
        }
    }

    private void ToggleTrail(bool visible)
    {
        UpdateCarsProgressAlongTrack();
        m_playerCar0?.Effects.ToggleQualifyingTrail(visible);
        m_playerCar1?.Effects.ToggleQualifyingTrail(visible);
        m_rivalCar0?.Effects.ToggleQualifyingTrail(visible);
        m_rivalCar1?.Effects.ToggleQualifyingTrail(visible);
    }

    public void Toggle(bool isActive)
    {
        gameObject.SetActive(isActive);
        IsActive = isActive;
        // IsActive is set before the trail toggle because ToggleTrail first moves cars to the
        // current progress, which only happens while active.
        ToggleTrail(isActive);
    }

    public void StartSequence()
    {
        m_playerCar0 = Game.Race.Cars.GetLocalPlayerCar(0);
        m_playerCar1 = Game.Race.Cars.GetLocalPlayerCar(1);
        m_rivalCar0 = Game.Race.Cars.GetRivalCar(0);
        m_rivalCar1 = Game.Race.Cars.GetRivalCar(1);
        
        AlignAllCarsFollow(new ClientCar[] {m_playerCar0, m_playerCar1, m_rivalCar0, m_rivalCar1});

        SetupForTrackLayout(Game.Race.Track.Layout);

        m_mainAnimator.SetTrigger("Start");

        Game.Race.PlayerReadyForQualifying();
    }

    public void SetupForTrackLayout(TrackLayout trackLayout)
    {
        var sectorPoints = trackLayout.GetSectorPoints();
        // Sector point 0 is used as the start/finish line and points 1 and 2 as the starts of
        // sectors 2 and 3, so the layout needs at least three sector points.
        m_startFinishLine.transform.position = trackLayout.GetPointPosition(sectorPoints[0]).Convert();
        m_startSector2.transform.position = trackLayout.GetPointPosition(sectorPoints[1]).Convert();
        m_startSector3.transform.position = trackLayout.GetPointPosition(sectorPoints[2]).Convert();

        AlignEntireTrack(trackLayout);
    }

    private void AlignEntireTrack(TrackLayout trackLayout)
    {
        // The target is the plain mean of all track points, e.g. points (0,0,0) and (10,0,20) give
        // (5,0,10); an empty track makes Average throw, and the lazy Select runs once per axis.
        var trackPoints = trackLayout.TrackPoints.Select(point => point.Position.Convert());
        var newTargetForEntireTrack = new Vector3(trackPoints.Average(point => point.x), trackPoints.Average(point => point.y), trackPoints.Average(point => point.z));

        m_entireTrackTarget.transform.position = newTargetForEntireTrack;
    }

    public void AlignAllCarsFollow(ClientCar[] cars)
    {
        var targets = new System.Collections.Generic.List<CinemachineTargetGroup.Target>();

        int nonNullCars = cars.Count(car => car != null);
        
        foreach (var car in cars)
        {
            if (car != null)
                targets.Add(new CinemachineTargetGroup.Target() { target = car.transform, radius = 5f, weight = 1f / nonNullCars });
        }

        m_allCars.m_Targets = targets.ToArray();
    }

    public void AlignLeadingCar(ClientCar car)
    {
        m_leadingCar.position = car.transform.position;
    }

    private ClientCar GetLeadingCar()
    {
        // Starts from player car 0 and only replaces it on strictly greater LapProgress, so ties
        // keep the earlier car: progress 0.4, 0.6, 0.6, 0.5 picks player car 1.
        ClientCar leadingCar = m_playerCar0;

        if (m_playerCar1 != null && m_playerCar1.LapProgress > leadingCar.LapProgress)
            leadingCar = m_playerCar1;
        
        if (m_rivalCar0 != null && m_rivalCar0.LapProgress > leadingCar.LapProgress)
            leadingCar = m_rivalCar0;
        
        if (m_rivalCar1 != null && m_rivalCar1.LapProgress > leadingCar.LapProgress)
            leadingCar = m_rivalCar1;
        
        return leadingCar;
    }

    #region Debugging
    private void PreviewCameraAnimations()
    {
        // Editor preview outside play mode: it places the leading marker and the first ClientCar
        // found at QualifyingCarsProgress on the track, baking the layout first if it has no
        // distance yet.
        if (Application.isPlaying == true)
            return;
        // For editor preview update (not in play mode)

        var car = FindObjectOfType<ClientCar>();
        var trackPrefab = FindObjectOfType<AITrack>();

        if (car == null || trackPrefab == null)
            return;

        if (trackPrefab.layout.TrackDistance <= 0)
            trackPrefab.layout.Bake();

        var leadingCarPosition = trackPrefab.layout.GetPositionFromProgress(QualifyingCarsProgress).Convert();
        var leadingCarNextPosition = trackPrefab.layout.GetPositionFromProgress(QualifyingCarsProgress + 0.01f).Convert();
        // Faces along the track by looking at the point 0.01 of progress further ahead.
        var leadingCarRotation = Quaternion.LookRotation(leadingCarNextPosition-leadingCarPosition);
        
        m_leadingCar.SetPositionAndRotation(leadingCarPosition, leadingCarRotation);
        car.transform.SetPositionAndRotation(leadingCarPosition, leadingCarRotation);
    }
    #endregion
}

/*
 * Shows one race car on the client, driven entirely by server tick updates, and keeps its lap
 * timing, tyre, fuel and pit state. HandleTickUpdate turns each tick's span index and span
 * coordinates into a world position, velocity and a continuous TrackDistance. Update then smooths
 * the rendered transform between ticks with the selected PositionSmoothing mode and aligns it to
 * the track surface. FinishedSector stores cumulative sector timestamps per lap, and the lap,
 * sector, gap and best-time queries are all differences of those timestamps. Init must run before
 * any tick or frame, since every track query goes through the layout it stores.
 */
using System;
using System.Collections.Generic;
using QuaroLia;
using QuaroLia.Messages;
using UnityEngine;
using UnityEngineNetStandard;

public partial class ClientCar : MonoBehaviour, ICar {

    [SerializeField] private MeshRenderer m_bodyMesh = null;
    [UnityEngine.Header("Wheels"), SerializeField] private Transform m_wheelFrontRight = null;
    [SerializeField] private Transform m_wheelFrontLeft = null;
    [SerializeField] private Transform m_wheelRearRight = null;
    [SerializeField] private Transform m_wheelRearLeft = null;

    private GameRules m_rules;
    private TrackLayout m_layout;

    /// <summary>
    /// Qualifying results in the order they were added, one per recorded run; the initial capacity
    /// of 5 is only a preallocation.
    /// </summary>
    private List<QualifyingRun> m_qualifyingRuns   = new List<QualifyingRun>(5);
    /// <summary>
    /// Tyre types used in the race as ints, in order: RaceStarted stores the starting set and each
    /// PitStop appends the newly fitted set.
    /// </summary>
    private List<int> m_tyres                     = new List<int>();

    private Transform[] m_wheels = null;

    /// <summary>
    /// One surface per wheel, in the same order as m_wheels; SetupWheels sets every entry to
    /// TrackDry.
    /// </summary>
    private WheelSurface[] m_wheelSurfaces = null;
    private CarSprite m_carSprites = null;

    private const float k_wheelRadius = 0.35f;

    private float[] m_bestSectorTimes = null;
    /// <summary>
    /// Indexed [lap][sector]; each entry is the race time at which that sector ended, not the
    /// sector's duration, so the getters below subtract neighbouring entries.
    /// </summary>
    private List<float[]> m_perLapSectorTimes = null;
    /// <summary>
    /// Highest lap number seen in FinishedSector; when it rises, the lap before it is complete and
    /// its time can be recorded.
    /// </summary>
    private int m_lapToSet = 0;

    public System.Action TeamUpdated;
    public System.Action CarIndexUpdated;
    public System.Action DriverIndexUpdated;

    private DriverCard m_driver;
    private QuaroLia.DriverStats m_driverStats;

    /// <summary>
    /// Span after NextSpan, refreshed on each span change using the pit choice, so
    /// GetSpanDataForPointOnCar can look one span ahead.
    /// </summary>
    private short m_nextNextSpan;
    /// <summary>
    /// Seconds since the driving style last changed, counted from tick dt; the fuel warnings stay
    /// quiet for the first 5 seconds after a change.
    /// </summary>
    private float m_drivingStyleTime;

    public Matrix4x4 CarWorldMatrix { get { return gameObject.transform.localToWorldMatrix; } }

    public CarEffects Effects { get; protected set; }
    public int RaceRank { get; set; }
    public int QualifyingRank { get; set; }
    public int CurrentLap { get; private set; }
    public int NumQualifyingRuns { get { return m_qualifyingRuns.Count; } }
    public int NumPitStops { get; private set; }

    public bool IsSafetyCar { get; set; }
    public bool IsLocalPlayer { get; set; }
    public bool IsRival { get; set; }
    public bool IsPlayerOrRival { get { return IsLocalPlayer || IsRival; } }

    public HVector2 Velocity { get; private set; }
    private float m_trackVelocity = 0f;

    public BoostRaceData Boost { get; set; }
    public string BoostGuid { get { return Boost == null ? string.Empty : Boost.Guid; } }

    public bool DoesHaveBoost { get { return Boost != null; } }
    public int CarIndex { get; private set; }
    public int DriverIndex { get; private set; }
    public int TeamIndex { get; private set; }
    public Team Team { get; private set; }

    public ETyreType CurrentTyres { get; set; }
    public ETyreType NextPitTyres { get; set; }

    public EDrivingStyle DrivingStyle { get; private set; }

    public List<int> RaceTyres       { get { return m_tyres; } }
    public ETyreType StartingTyres   { get { return m_tyres.Count > 0 ? (ETyreType)m_tyres[0] : 0; } }

    public int CurrentSectorInLap   { get; private set; }

    public float TrackDistance { get; private set; }
    public float SpanDistance { get; private set; }
    public float SpanLine { get; private set; }

    public float LastLapTime { get; private set; }
    public float BestLapTime { get; private set; }
    public float BestQualifyingLapTime { get; private set; }
    public int BestLap { get; private set; }
    public bool PittingThisLap { get; set; }
    /// <summary>
    /// True when either end of the previous span or of the next span is a pit lane track point, so
    /// the car counts as in the pit lane while entering or leaving it.
    /// </summary>
    public bool InPitLane {
        get {
            var prevStartTP = m_layout.TrackPoints[m_layout.GetSpanStartTrackPoint(PrevSpan)];
            var prevEndTP = m_layout.TrackPoints[m_layout.GetSpanEndTrackPoint(PrevSpan)];
            var nextStartTP = m_layout.TrackPoints[m_layout.GetSpanStartTrackPoint(NextSpan)];
            var nextEndTP = m_layout.TrackPoints[m_layout.GetSpanEndTrackPoint(NextSpan)];

            return prevStartTP.IsPitLane || prevEndTP.IsPitLane || nextStartTP.IsPitLane || nextEndTP.IsPitLane;
        }
    }
    public int Score { get { return F1GameRules.GetScoreForRank(RaceRank); } }
    public bool DidQualify { get; private set; }
    public string DriverTagName { get { return IsSafetyCar ? Game.Localise(LocalisationKeys.SAFETY_CAR_TAGNAME) : m_driver.TagName; } }
    public string DriverName { get { return IsSafetyCar ? Game.Localise(LocalisationKeys.SAFETY_CAR_NAME) : m_driver.Name; } }
    public string DriverGUID { get { return m_driver.GUID; } }
    public string DriverIcon { get { return m_driver.Icon; } }

    public MeshRenderer BodyRenderer {
        get { return m_bodyMesh; }
    }

    public ECarType Type { get; private set; }
    public float TyreCondition { get; set; }
    public float Fuel { get; set; }
    public float Speed { get { return Velocity.Length(); } }
    public float Steering { get; private set; }
    public float Aero { get; set; }
    public float Gearing { get; set; }

    public bool IsQualifying { get; set; }
    public bool Retired { get; set; }
    public bool RemovedFromTrack { get; set; }
    public bool Crashed { get; set; }

    public bool IsBrokenDown { get; set; }
    public bool IsBraking { get; private set; }
    public bool Skidding { get; private set; }
    public int NumberOfBreakdowns { get; set; }
    
    /// <summary>
    /// The raw span fields start at -1 before the first tick; these clamp that to span 0 so layout
    /// lookups get a valid index.
    /// </summary>
    public short PrevSpan { get { return (short)Mathf.Max(m_prevSpan, 0); } }
    public short NextSpan { get { return (short)Mathf.Max(m_nextSpan, 0); } }

    /// <summary>
    /// Laps are counted from 1, so the race is over once the lap counter passes the lap count.
    /// </summary>
    public bool FinishedRace { get { return CurrentLap > Game.Race.LapCount; } }

    /// <summary>
    /// Wraps TrackDistance into one lap and normalises it: with a 5000 track, 12000 gives
    /// (12000+5000)%5000 = 2000, so 0.4, and -200 gives 4800, so 0.96.
    /// </summary>
    public float LapProgress {
        get {
            if( Game.Race.Track.Layout == null ) {
                return 0f;
            }
            float trackLength = Game.Race.Track.Layout.TrackDistance;
            float progress = ( TrackDistance + trackLength ) % trackLength;
            return progress / trackLength;
        }
    }

    /// <summary>
    /// Counts every sector time received across all laps, from the flat list that FinishedSector
    /// appends to.
    /// </summary>
    public int NumSectorTimes { get { return m_sectorTimes.Count; } }

    private void Awake() {
        Effects = GetComponent<CarEffects>();
    }

    public QuaroLia.QualifyingRun GetQualifyingRun(int i) {
        return m_qualifyingRuns[i];
    }

    /// <summary>
    /// Stores a sector's cumulative end time and, the first time a higher lap number arrives,
    /// records the time of the lap that just finished.
    /// </summary>
    public void FinishedSector( float sectorTime, int lap, int sector ) {
        if( IsSafetyCar ) {
            Debug.LogError( "Safety car shouldn't be receiving sector times" );
            return;
        }
        if( IsQualifying ) {
            Debug.LogError( "Shouldn't be receiving sector times during qualifying" );
            return;
        }
        // Grows the per-lap table so the incoming lap index exists, adding one array of NumSectors
        // entries per missing lap.
        while( m_perLapSectorTimes.Count <= lap ) {
            m_perLapSectorTimes.Add( new float[m_layout.NumSectors] );
        }
        // Rethrows a bad index as an error that names the lap and sector that were out of range.
        try {
            m_perLapSectorTimes[lap][sector] = sectorTime;
        } catch( Exception ) {
            throw new IndexOutOfRangeException( string.Format( "[{0}][{1}] is not a valid index in m_perLapSectorTimes", lap, sector ) );
        }
        m_sectorTimes.Add( sectorTime );
        // Example: reports for lap 3 begin, so m_lapToSet goes 2→3 and lap 2 is timed from [3][0]
        // minus [2][0]; [3] exists because the loop above just added it.
        if( m_lapToSet < lap ) {

            //lap time recorded for previous lap
            m_lapToSet = lap;

            // No lap time is recorded when the new lap is 1, so the first lap-time record happens
            // once lap 2 is reached.
            if( m_lapToSet > 1 ) {
                var lapTime = GetLapTime( m_lapToSet - 1 );
                recordLapTime( lapTime );
            }
        }
        CurrentSectorInLap = sector;
    }

    /// <summary>
    /// Lap time is the gap between the sector-0 timestamps of this lap and the next one; for
    /// example [2][0]=95.0 and [3][0]=185.5 give 90.5, clamped to be no less than 0.
    /// </summary>
    public float GetLapTime( int lap ) {
        if( lap >= m_perLapSectorTimes.Count || lap < 0 ) {
            return 0;
        }

        var sectorTime = m_perLapSectorTimes[lap][0];
        var nextSectorTime = m_perLapSectorTimes[lap + 1][0];

        return HMathf.Max( 0, nextSectorTime - sectorTime );
    }

    /// <summary>
    /// Returns how far this car is behind the other car, measured at the last sector this car
    /// completed; the result is clamped to 0 when this car is ahead.
    /// </summary>
    public float getGap( ClientCar otherCar ) {

        if( otherCar == null ) {
            return 0.0f;
        }

        int sector, lap;

        // Sector 0 is the current one, so the last completed sector belongs to the previous lap:
        // with 3 sectors on lap 5, that is sector 2 of lap 4.
        if( CurrentSectorInLap == 0 ) {
            sector = m_layout.NumSectors - 1;
            lap = CurrentLap - 1;
        } else {
            sector = CurrentSectorInLap - 1;
            lap = CurrentLap;
        }

        var thisTime = GetSectorTimeSinceStart( lap, sector );
        var otherTime = otherCar.GetSectorTimeSinceStart( lap, sector );

        return Mathf.Max( 0, thisTime - otherTime );
    }

    /// <summary>
    /// Returns the cumulative time at which the sector before the given one ended, which is when
    /// that sector began; for sector 0 this is the last sector of the previous lap.
    /// </summary>
    public float GetSectorTimeSinceStart( int lap, int sector ) {
        // The first sector of the race starts at time 0, and laps beyond CurrentLap have no data,
        // so both cases give 0.
        if( lap <= 0 && sector == 0 ) {
            return 0;
        }
        if( lap > CurrentLap || lap < 0 ) {
            return 0;
        }
        if( sector == 0 ) {
            return m_perLapSectorTimes[lap - 1][m_layout.NumSectors - 1];
        }
        if( lap >= m_perLapSectorTimes.Count || sector - 1 >= m_perLapSectorTimes[lap].Length ) {
            return 0;
        }
        return m_perLapSectorTimes[lap][sector - 1];
    }

    /// <summary>
    /// Scans every lap for the smallest positive duration of this sector; 0 means no lap has a
    /// usable time yet.
    /// </summary>
    public float GetBestSectorTime( int sector ) {
        float best = 0;
        for( int lap = 0; lap < m_perLapSectorTimes.Count; ++lap ) {
            float t = GetSectorTime( lap, sector );
            if( t > 0 && ( t < best || best == 0 ) ) {
                best = t;
            }
        }
        return best;
    }

    /// <summary>
    /// A sector's duration is its end timestamp minus the previous sector's end timestamp, taken
    /// from the previous lap when sector is 0, and clamped to be no less than 0.
    /// </summary>
    public float GetSectorTime( int lap , int sector ) {
        if( lap == 0 && sector == 0 ) {
            return 0;
        }
        if( lap > CurrentLap || lap < 0 ) {
            return 0;
        }
        try {
            float prev;
            if( sector == 0 ) {
                prev = m_perLapSectorTimes[lap - 1][m_layout.NumSectors - 1];
            } else {
                prev = m_perLapSectorTimes[lap][sector - 1];
            }

            float curr = m_perLapSectorTimes[lap][sector];
            return HMathf.Max( 0, curr - prev );
        } catch( ArgumentOutOfRangeException ) {
            Debug.LogErrorFormat( "Trying to get invalid sector time {0} {1} for car {2}", lap, sector, CarIndex );
            return 666;
        }
    }

    /// <summary>
    /// A best lap of 0 means none has been set yet, so the first recorded lap always becomes the
    /// best, together with the lap number at that moment.
    /// </summary>
    private void recordLapTime( float lapTime ) {

        LastLapTime = lapTime;
        Debug.LogFormat( "Recorded lap time {0}: {1} - {2}", name, CurrentLap, lapTime );

        if( LastLapTime < BestLapTime ||
            Mathf.Approximately( BestLapTime, 0 ) ) {
            BestLapTime = LastLapTime;
            BestLap = CurrentLap;
        }
    }

    /// <summary>
    /// Keeps the lowest qualifying time, with 0 meaning unset, and logs every attempt as a
    /// qualifying run on the current tyres.
    /// </summary>
    private void recordQualifyingLapTime( float lapTime ) {
        Debug.LogFormat( "Recorded qualifying time {0}: {1} - {2}", name, CurrentLap, lapTime );

        if( lapTime < BestQualifyingLapTime ||
            Mathf.Approximately( BestQualifyingLapTime, 0 ) ) {
            BestQualifyingLapTime = lapTime;
        }

        m_qualifyingRuns.Add( new QualifyingRun( CurrentTyres, lapTime ) );
    }

    public void StartQualifying() {
        IsQualifying = true;
        CurrentLap = 0;
        // Starting on the last sector means the first sector crossing begins a lap.
        CurrentSectorInLap = m_layout.NumSectors - 1;
    }

    public void FinishQualifying() {
        IsQualifying = false;
        CurrentLap = 0;
        m_lapToSet = 0;
        // Resetting the spans to -1 and the smoothed distance to its -1 marker makes the next tick
        // count as a span change and restarts prediction from scratch.
        m_prevSmoothedTrackDistance = -1f;
        m_prevSpan = m_nextSpan = -1;
    }

    /// <summary>
    /// Unlike recordQualifyingLapTime, this overwrites the best qualifying time without comparing,
    /// and then logs the run.
    /// </summary>
    public void SetQualifyingTime( float lapTime ) {
        BestQualifyingLapTime = lapTime;

        AddQualifyingRun( CurrentTyres, lapTime );
    }

    public void AddQualifyingRun ( ETyreType tyres, float lapTime ) {
        m_qualifyingRuns.Add( new QualifyingRun( tyres, lapTime ) );
    }

    private void SetupWheels() {
        // The order matters: AnimateWheels treats indices 0 and 1 as the front wheels that steer.
        m_wheels = new Transform[4] {
            m_wheelFrontRight,
            m_wheelFrontLeft,
            m_wheelRearRight,
            m_wheelRearLeft
        };

        m_wheelSurfaces = new WheelSurface[4].Populate( WheelSurface.TrackDry );
    }

    /// <summary>
    /// Runs Init again with the values stored at the last Init, which resets sector history, tyres,
    /// fuel and status flags.
    /// </summary>
    public void Reset() {
        Init( m_rules, m_layout, CarIndex, DriverIndex, TeamIndex, Team, Type, IsLocalPlayer );
    }

    /// <summary>
    /// Must run before ticks or frames arrive: it stores the rules and layout that every track and
    /// range query uses, builds the wheel array, and clears timing history.
    /// </summary>
    public void Init( GameRules rules, TrackLayout layout, int carIndex, int driverIndex, int teamIndex, Team teamEnum, ECarType type, bool isLocalPlayer ) {
        m_carSprites = GetComponent<CarSprite>();

        m_rules     = rules;
        m_layout    = layout;
        CarIndex    = carIndex;
        DriverIndex = driverIndex;
        TeamIndex   = teamIndex;
        Team        = teamEnum;
        Type        = type;
        IsSafetyCar     = type == ECarType.SafetyCar;
        IsLocalPlayer = isLocalPlayer;

        SetupWheels();

        m_perLapSectorTimes = new List<float[]>();
        CurrentLap = 0;
        // The car starts on the last sector, so the first sector crossing begins a lap.
        CurrentSectorInLap = layout.NumSectors - 1;

        CurrentTyres = ETyreType.Soft;
        DrivingStyle = EDrivingStyle.Neutral;

        Retired = false;
        Crashed = false;

        Fuel = 1f;
        TyreCondition = 1f;

        IsBrokenDown = false;

        // Raised after Team and the indices are assigned, so listeners see the new team.
        if( TeamUpdated != null ) {
            TeamUpdated();
        }

        // Only non-safety cars get the team material from the palette; the safety car keeps its
        // own material.
        if ( IsSafetyCar ) {
            name = "Safety Car";
        } else {
            name = string.Format( "{0}. Team ({1}) {2} Car {3}: {4}", CarIndex, TeamIndex, Team, DriverIndex, Type );
            m_bodyMesh.sharedMaterial = Game.Palette.TeamMaterial( this );
        }

        m_carSprites.SetCar( this );
    }

    /// <summary>
    /// Extra pit time is added only for a broken-down car and shrinks as reliability rises: a total
    /// reliability of 50 gives a speed of 0.5 and 2 extra time units.
    /// </summary>
    public float GetPitStopRepairTime()
    {
        float extraTime = 0f;
        if (IsBrokenDown)
        {
            TeamLoadout myLoadout = Game.SeriesList.CurrentSeries.PlayerLoadout;
            float speed = myLoadout.Car.TotalReliability() * 0.01f;
            extraTime = 1 / speed; 
        }

        return extraTime;
    }

    /// <summary>
    /// Base pit stop time from the current series' player loadout, plus any repair time.
    /// </summary>
    public float GetPitStopTime()
    {
        TeamLoadout myLoadout = Game.SeriesList.CurrentSeries.PlayerLoadout;
        float pitStopTime = myLoadout.PitStopTime;

        pitStopTime += GetPitStopRepairTime();

        return pitStopTime;
    }

    /// <summary>
    /// Begins the race's tyre history with the tyres fitted at the start, so StartingTyres reads
    /// entry 0.
    /// </summary>
    public void RaceStarted() {
        m_tyres.Clear();

        m_tyres.Add( (int)CurrentTyres );
    }

    /// <summary>
    /// Applies one server tick. The span change comes first because the position, the TrackDistance
    /// and the velocities below all read the spans it sets.
    /// </summary>
    public void HandleTickUpdate( CarTickUpdate tickUpdate, float dt ) {
        m_serverYaw = tickUpdate.Yaw * Mathf.Rad2Deg;

        m_drivingStyleTime += dt;

        // On entering a new span, the lap counter catches up with the highest lap seen in sector
        // reports, and the previous and next-next spans are worked out again.
        if( tickUpdate.NextSpan != m_nextSpan ) {
            if (CurrentLap < m_lapToSet)
                CurrentLap = m_lapToSet;

            m_prevSpan = (short)( tickUpdate.NextSpan - 1 );
            // The next span is 0, so next-1 would be negative; the old next span is used as the
            // previous one instead.
            if( m_prevSpan < 0 ) {
                m_prevSpan = m_nextSpan;
            }
            m_nextSpan = tickUpdate.NextSpan;

            m_nextNextSpan = (short)m_layout.getNextSpan( NextSpan, PittingThisLap );
        }

        Steering                = tickUpdate.Steering;

        IsBraking               = tickUpdate.Braking;

        Skidding                = tickUpdate.Skidding;

        // Fuel and tyre wear arrive as percentages: 73 becomes 0.73, and values outside 0–100 are
        // clamped to 0–1.
        Fuel                    = Mathf.Clamp01( tickUpdate.Fuel / 100f );
        TyreCondition           = Mathf.Clamp01( tickUpdate.TyreCondition / 100f );

        SpanDistance = m_layout.ConvertByteToSpanDistance( tickUpdate.SpanDistance, 32 );
        SpanLine = m_layout.ConvertShortToLRCoordinate(tickUpdate.SpanLine);

        Span span = m_layout.GetSpan( NextSpan );

        var pos = HClass.Convert( span.WorldPositionFromSpanCoordinate( SpanDistance, SpanLine ) );

        // The displacement is taken before m_serverPosition is overwritten; together with the
        // frame time gathered in smoothPosition it gives the velocity.
        var displacement = pos - m_serverPosition;
        m_serverPosition = pos;

        float prevTrackDistance = TrackDistance;
        UpdateTrackDistance();

        // m_secondsSinceLastTick is counted up by smoothPosition each frame; while it is 0, the
        // old velocities are kept so nothing is divided by zero.
        if( m_secondsSinceLastTick > 0f ) {
            Velocity = HClass.Convert(displacement) / m_secondsSinceLastTick;

            // calc track distance change per second
            m_trackVelocity = (TrackDistance - prevTrackDistance) / m_secondsSinceLastTick;

            // clamp track velocity because sometimes we flip the track distance placing the car
            // back on the straight when it's about to start the turn after and this produces a lot velocity
            m_trackVelocity = Mathf.Clamp(m_trackVelocity, -m_maxTrackVelocity, m_maxTrackVelocity);
        }

        // Reset so that prediction and the next velocity are measured from this tick.
        m_secondsSinceLastTick = 0;

        // Outside qualifying and finished modes, the car snaps to the server pose here, and Update
        // smooths it on later frames.
        if ( Game.RaceMode != RaceMode.Finished && Game.RaceMode != RaceMode.Qualifying ) {
            UpdatePositionAndAlignToTrack( m_serverPosition, m_serverYaw );
        }

        // if it's a safety car on track, change the driving style, it's the suggested way
        if ( Game.Race.IsSafetyCarOnTrack && DrivingStyle == EDrivingStyle.Attack ) {
            DrivingStyle = EDrivingStyle.Neutral;
        }

        // Once past the last lap, the car is set to conserve.
        if ( FinishedRace ) {
            DrivingStyle = EDrivingStyle.Conserve;
        }

        if ( Game.RaceMode != RaceMode.Finished && Game.RaceMode != RaceMode.Qualifying ) {
            UpdateDriverFeedback();
        }
    }

    /// <summary>
    /// Maps the world XZ plane to a 2D vector; height is added again later from the track.
    /// </summary>
    private Vector2 Vector3dTo2d( Vector3 vec ) {
        return new Vector2( vec.x, vec.z );
    }

    private Vector3 Vector2dTo3d( Vector2 vec ) {
        return new Vector3( vec.x, 0, vec.y );
    }

    /// <summary>
    /// Negative means no smoothed track distance yet; TrackCoordinatePrediction then starts from
    /// the current prediction instead of blending.
    /// </summary>
    private float m_prevSmoothedTrackDistance = -1f;

    private short m_nextSpan = -1;
    private short m_prevSpan = -1;

    private float[] m_wheelRoll = new float[4];

    protected List<float> m_sectorTimes = new List<float>();

    public enum PositionSmoothing {
        None,
        LerpToLastTick,
        TrackCoordinates,
        WorldCoordinatePrediction,
        TrackCoordinatePrediction
    }

    /// <summary>
    /// Chooses how the rendered position is derived between server ticks; TrackCoordinatePrediction
    /// also changes the point UpdateTrackDistance measures from.
    /// </summary>
    [SerializeField] private PositionSmoothing m_positionSmoothing = PositionSmoothing.TrackCoordinates;
    [SerializeField] private bool m_rotationSmoothing = true;
    [SerializeField] private bool m_smoothTrackAlignment = true;
    /// <summary>
    /// Seconds after a tick beyond which the prediction modes stop moving the car until the next
    /// tick.
    /// </summary>
    [SerializeField] private float m_maxPredictionTime = 0.5f;
    /// <summary>
    /// Limit on track distance change per second, used against jumps when TrackDistance flips
    /// between spans.
    /// </summary>
    [SerializeField] private float m_maxTrackVelocity = 50f;

    private Vector2 m_prevSmoothedPosition;
    private Vector2 m_serverPosition;

    private float m_prevSmoothedYaw;
    private float m_serverYaw;

    private float m_secondsSinceLastTick = 0;

    /// <summary>
    /// Runs each frame from Update: it builds the rendered pose from the last server state using
    /// the chosen mode, stores it for the next frame's blend, and applies it.
    /// </summary>
    private void smoothPosition( PositionSmoothing positionSmoothingType, bool smoothRotation ) {
        m_secondsSinceLastTick += Time.smoothDeltaTime;

        // Frame time relative to about 30 frames per second: at 60 fps this is about 0.5, so half
        // the remaining gap is closed each frame.
        float amountToSmooth = Time.smoothDeltaTime / 0.033f;

        var finalPosition = m_serverPosition;

        // Before the race clock starts, the car sits at the raw server position.
        if ( Game.Race.RaceTime > 0 && positionSmoothingType != PositionSmoothing.None ) {
            switch ( positionSmoothingType ) {
                case PositionSmoothing.WorldCoordinatePrediction:
                    // predict where we'll be from the last known velocity,
                    // but only for a limited time after the last tick

                    if ( m_secondsSinceLastTick > m_maxPredictionTime ) {
                        // Returning here skips the transform update and leaves the smoothed state
                        // unchanged, so the car holds its last pose.
                        return;
                    }

                    finalPosition = m_serverPosition + HClass.Convert( Velocity ) * m_secondsSinceLastTick;

                    break;
                case PositionSmoothing.LerpToLastTick:
                    // no prediction, just interpolate towards our last known position

                    finalPosition = Vector2.Lerp( m_prevSmoothedPosition, m_serverPosition, amountToSmooth );
                    break;
                case PositionSmoothing.TrackCoordinates:
                    // simply derive world position purely from track distance and offset
                    var worldPos = HClass.Convert( m_layout.GetPositionFromDistance( TrackDistance, SpanLine ) );
                    finalPosition = Vector3dTo2d( worldPos );
                    break;
                case PositionSmoothing.TrackCoordinatePrediction:
                    // no point predicting after ~0.5 seconds, it's already going to be faster than
                    // world coordinates most of the time, but there are more significant failures
                    // when going around corners that are awful, even without prediction

                    if ( m_secondsSinceLastTick > m_maxPredictionTime ) {
                        return;
                    }

                    var pitLaneStartSpan = m_layout.GetPitLaneStartSpan();
                    bool isPitting = PittingThisLap;
                    bool isInPit = InPitLane;

                    // disable prediction when entering or leaving the pit
                    bool shouldPredict = !isInPit && !(isPitting && m_nextSpan == pitLaneStartSpan);

                    if ( shouldPredict ) {
                        // move the smoothed position forward along the track by the current velocity
                        // then amount to smooth between that and the last index
                        var prevSmoothPos = m_prevSmoothedPosition;
                        // Example: TrackDistance 1000, track velocity 40 and 0.1 s since the tick
                        // give 1004; a previous smoothed 1001 blends halfway to 1002.5.
                        float newTrackDist = TrackDistance + m_trackVelocity * m_secondsSinceLastTick;
                        if ( m_prevSmoothedTrackDistance < 0 ) {
                            m_prevSmoothedTrackDistance = newTrackDist;
                        }
                        float smoothedTrackDist = Mathf.Lerp( m_prevSmoothedTrackDistance, newTrackDist, 0.5f );
                        
                        HVector3 pos = default( HVector3 );
                        HQuaternion rot = default( HQuaternion );
                        m_layout.GetWorldCoordinatesFromTrackCoordinates( smoothedTrackDist, SpanLine, out pos, out rot );
                        prevSmoothPos = Vector3dTo2d( HClass.Convert( pos ) );

                        finalPosition = prevSmoothPos;

                        m_prevSmoothedTrackDistance = smoothedTrackDist;
                    } else {
                        // Prediction is off near the pit lane, and the marker is reset so that a
                        // later prediction does not blend from a stale distance.
                        m_prevSmoothedTrackDistance = -1;
                    }

                    break;
            }
        }
        float interpYaw;

        if ( smoothRotation ) {
            interpYaw = Mathf.LerpAngle( m_prevSmoothedYaw, m_serverYaw, amountToSmooth );
        } else {
            interpYaw = m_serverYaw;
        }

        m_prevSmoothedYaw = interpYaw;
        m_prevSmoothedPosition = finalPosition;

        // In the prediction modes, returning early above also skips the yaw update.
        UpdatePositionAndAlignToTrack( finalPosition, interpYaw ); 
    }

    /// <summary>
    /// Metres of fuel left at the current style: the full-tank range for that style scaled by the
    /// remaining fuel fraction and rounded.
    /// </summary>
    public int RemainingFuelDistance {
        get { return GetRemainingFuelDistance(DrivingStyle); }
    }

    public int GetRemainingFuelDistance(EDrivingStyle drivingStyle) {
        return Mathf.RoundToInt(GetFuelRangeMeters(drivingStyle) * Fuel);
    }

    public int GetRemainingTyreDistance(EDrivingStyle drivingStyle, ETyreType tyreType) {
        return Mathf.RoundToInt(GetTyreRangeMeters(tyreType, drivingStyle) * TyreCondition);
    }

    public int RemainingTyreDistance {
        get { return Mathf.RoundToInt(GetTyreRangeMeters(CurrentTyres, DrivingStyle) * TyreCondition); }
    }

    /// <summary>
    /// Distance still to drive: full laps times track length minus distance covered, so a 5000
    /// track, 50 laps and 12000 covered give 238000.
    /// </summary>
    public int RemainingRaceDistance {
        get { return Mathf.RoundToInt(m_layout.TrackDistance * Game.Race.LapCount - TrackDistance); }
    }

    /// <summary>
    /// Radio warnings are only for the local player's car while it races normally, outside the pit
    /// lane and with no safety car.
    /// </summary>
    public void UpdateDriverFeedback() {

        if ( !IsLocalPlayer || Retired || FinishedRace || Game.Race.IsSafetyCarOnTrack || InPitLane) {
            return;
        }

        if ( HasTooLittleFuel() ) {
            Game.Commentary.PlayFeedback( EFeedbackId.LowFuel, DriverIndex );
        }

        if ( HasTooMuchFuel() ) {
            Game.Commentary.PlayFeedback( EFeedbackId.TooMuchFuel, DriverIndex );
        }

        if ( NeedsToChangeToWetTyres() ) {
            Game.Commentary.PlayFeedback( EFeedbackId.RainWarning, DriverIndex );
        }
    }

    public bool NeedsToChangeToWetTyres() {
        return Game.Race.IsRainForecast && CurrentTyres != ETyreType.Wet && NextPitTyres != ETyreType.Wet;
    }

    /// <summary>
    /// Fires when even the next driving style after the current one would still reach the finish,
    /// meaning fuel is being saved that is not needed.
    /// </summary>
    public bool HasTooMuchFuel() {
        if ( Retired || FinishedRace || Game.Race.IsSafetyCarOnTrack ) {
            return false;
        }

        // Attack is excluded, and nothing fires within 5 seconds of a style change, so the ranges
        // can settle first.
        if ( DrivingStyle == EDrivingStyle.Attack || m_drivingStyleTime < 5f) {
            return false;
        }

        bool hasEnoughFuelNow = RemainingFuelDistance > RemainingRaceDistance;

        bool hasEnoughSavingFuel = false;
        if ( hasEnoughFuelNow ) {
            hasEnoughSavingFuel = GetRemainingFuelDistance( DrivingStyle + 1 ) > RemainingRaceDistance;   // more aggressive driving
        }

        return hasEnoughSavingFuel;
    }

    /// <summary>
    /// Warns when the current style cannot reach the finish; Conserve never warns because there is
    /// no style left to save more fuel with.
    /// </summary>
    public bool HasTooLittleFuel() {
        if ( Retired || FinishedRace || Game.Race.IsSafetyCarOnTrack) {
            return false;
        }
         
        if ( DrivingStyle == EDrivingStyle.Conserve || m_drivingStyleTime < 5f) {
            return false;
        }

        int remainingFuelRace = RemainingRaceDistance;

        if ( DrivingStyle == EDrivingStyle.Attack ) {

            bool hasEnoughToGetToRaceEnd = GetRemainingFuelDistance( EDrivingStyle.Attack ) > remainingFuelRace;    // aggro vs race distance
            // In Attack, a warning also needs 80% of the Neutral range to fall short: with 10000
            // left, an Attack range of 9000 and a Neutral range of 12000 (0.8×12000=9600), both
            // fail and it warns.
            bool hasEnoughToGetToRaceEndBetter = GetRemainingFuelDistance( EDrivingStyle.Neutral ) * 0.8f > remainingFuelRace;    // standard vs race distance

            return !hasEnoughToGetToRaceEnd && !hasEnoughToGetToRaceEndBetter;
        } else if( DrivingStyle == EDrivingStyle.Neutral ) {
            bool hasEnoughToGetToRaceEnd = GetRemainingFuelDistance( EDrivingStyle.Neutral ) > remainingFuelRace;    // standard vs race distance
            return !hasEnoughToGetToRaceEnd;
        }

        return false;
    }

    /// <summary>
    /// Compares the tyre range left at the current style with the remaining race distance; it is
    /// false when retired, finished, or under a safety car.
    /// </summary>
    public bool TyresWillRunOutBeforeEndOfRace() {
        bool tyresWillRunOut = false;
        if ( !Retired && !FinishedRace && !Game.Race.IsSafetyCarOnTrack ) {
            tyresWillRunOut = RemainingTyreDistance < RemainingRaceDistance;
        }
        return tyresWillRunOut;
    }

    public void SetTrackDistanceNormalised( float normalised ) {
        TrackDistance = normalised * m_layout.TrackDistance;
    }

    /// <summary>
    /// In qualifying mode, player and rival cars that have runs are placed directly from
    /// TrackDistance; all other cases use the smoothing path.
    /// </summary>
    void Update() {

        bool isQualifyingSummary = Game.RaceMode == RaceMode.Qualifying;
        bool hasDoneMoves = NumQualifyingRuns > 0;
        if( IsPlayerOrRival && isQualifyingSummary && hasDoneMoves ) {
            // Lateral track offset per car: CarIndex 1 gives 0.15 and CarIndex 3 gives 0.65.
            float lateral = 0.15f + ( CarIndex - 1 ) * ( 0.25f );
            // Each qualifying rank moves the car 2 distance units back along the track, so cars
            // line up by rank.
            m_layout.GetWorldCoordinatesFromLapProgressAndLine( ( TrackDistance - QualifyingRank * 2.0f ) / m_layout.TrackDistance, lateral, out HVector3 p, out HQuaternion r );
            m_serverPosition = Vector3dTo2d( HClass.Convert( p ) );
            m_serverYaw = r.y;
            transform.SetPositionAndRotation( HClass.Convert( p ), HClass.Convert( r ) );

            // The car counts as qualified once its rank-offset progress reaches a full lap.
            if( ( TrackDistance - QualifyingRank * 2.0f ) / m_layout.TrackDistance >= 1.0f ) {
                DidQualify = true;
            }
        } else {
            smoothPosition( m_positionSmoothing, m_rotationSmoothing );
        }
    }

    /// <summary>
    /// Rolls each wheel by the distance covered this frame. At a speed of 22 and dt 0.1, 2.2
    /// divided by the circumference of about 2.199 is about one turn, which is about 360 degrees.
    /// </summary>
    public void AnimateWheels( float dt ) {
        for( int i = 0; i < 4; ++i ) {
            float circumference = k_wheelRadius * 2 * Mathf.PI;
            float distance = ( Speed * dt ) / circumference;
            float roll = distance * 360;

            m_wheelRoll[i] -= roll;

            var rot = Quaternion.AngleAxis( m_wheelRoll[i], Vector3.right );
            // front wheels apply steering
            if ( i < 2 ) {
                // Steering yaw is applied after the roll, so front wheels turn about the car's up
                // axis while still spinning.
                rot = Quaternion.AngleAxis( Steering * Mathf.Rad2Deg, Vector3.up ) * rot;
            }
            m_wheels[i].localRotation = rot;
        }
    }

    /// <summary>
    /// Places the car at the 2D position and yaw, then takes its height and tilt from the track at
    /// the current TrackDistance and SpanLine, not from the pos argument.
    /// </summary>
    public void UpdatePositionAndAlignToTrack( Vector2 pos, float yaw ) {
        if( transform == null ) {
            return;
        }

        transform.SetPositionAndRotation( Vector2dTo3d( pos ), Quaternion.Euler( 0.0f, yaw, 0.0f ) );

        getTrackOrientation( out Vector3 normal, out Vector3 forward, out float height );

        transform.position = new Vector3( transform.position.x, height, transform.position.z );

        // The forward direction is already flattened onto the track plane, so LookRotation pitches
        // and rolls the car to match the surface while keeping its heading.
        var finalRotation = Quaternion.LookRotation( forward, normal );

        if ( m_smoothTrackAlignment ) {
            // The blend weight is frame time relative to about 30 fps, the same as in
            // smoothPosition.
            transform.rotation = Quaternion.Lerp( transform.rotation, finalRotation, Time.smoothDeltaTime / 0.033f );
        } else {
            transform.rotation = finalRotation;
        }
    }

    private void getTrackOrientation( out Vector3 normal, out Vector3 forward, out float height ) {
        m_layout.GetWorldCoordinatesFromTrackCoordinates( TrackDistance, SpanLine, out HVector3 pos, out HQuaternion rot );
        normal = HClass.Convert( rot ) * Vector3.up;
        // Projects the car's forward vector onto the plane perpendicular to the track normal.
        forward = transform.forward - normal * Vector3.Dot( transform.forward, normal );
        height = pos.y;
    }

    /// <summary>
    /// Returns the fractional position of a point between two consecutive spans, together with
    /// those spans. A negative distance to the next span means the point is past it, so the next
    /// and next-next spans are used instead.
    /// </summary>
    public float GetSpanDataForPointOnCar( Vector2 worldPos2d, out int span0, out int span1 ) {
        
        float prevDist = m_layout.GetDistanceToSpan( PrevSpan, HClass.Convert(worldPos2d) );
        float nextDist = m_layout.GetDistanceToSpan( NextSpan, HClass.Convert( worldPos2d ) );
        float nextNextDist = m_layout.GetDistanceToSpan( m_nextNextSpan, HClass.Convert(worldPos2d));
        if( nextDist < 0 ) {
            span0 = NextSpan;
            span1 = m_nextNextSpan;
            // Example: nextDist -1 and nextNextDist -5 give -1/(-1+5) = -0.25, the same ratio
            // formula that UpdateTrackDistance uses.
            return nextDist / ( nextDist - nextNextDist );
        }

        span0 = PrevSpan;
        span1 = NextSpan;
        return prevDist / ( prevDist - nextDist );
    }

    /// <summary>
    /// Builds a TrackDistance that keeps growing across laps: the start of the previous span plus
    /// whole laps, plus the fraction of the way to the next span.
    /// </summary>
    private void UpdateTrackDistance() {
        Span span = m_layout.GetSpan(PrevSpan);

        float trackdist = span.Distance;
        // CurrentLap starts at 1, so lap 1 adds no whole laps.
        int lap = CurrentLap - 1;
        float totalDist = m_layout.TrackDistance;
        TrackDistance = trackdist + (lap * totalDist);

        // lerp between the start span point and end span point to get the final track distance
        // this is done so we don't actually update the track distance till we've actually finished a span
        // in other words, the distance moved along the track this tick isn't all applied instantly, it's applied
        // as we move towards the end point.
        var worldPos = m_serverPosition;

        if ( m_positionSmoothing == PositionSmoothing.TrackCoordinatePrediction ) {
            worldPos = Vector2.Lerp( m_prevSmoothedPosition, m_serverPosition, 0.5f );
        }
        int prevSpanIdx = PrevSpan;
        short nextSpanIdx = NextSpan;
        float prevSpanDist = m_layout.GetDistanceToSpan( prevSpanIdx, HClass.Convert(worldPos) );
        float nextSpanDist = m_layout.GetDistanceToSpan( nextSpanIdx, HClass.Convert(worldPos) );
        float prevSpanStart = m_layout.GetSpan( prevSpanIdx ).Distance;
        float nextSpanStart = m_layout.GetSpan( nextSpanIdx ).Distance;

        // The span that closes the lap, or the span before the pit lane start line, wraps to
        // distance 0; treating its end as the full track length keeps the span length positive.
        if ( nextSpanIdx == 0 || nextSpanIdx == m_layout.GetPitLaneStartLineSpan() ) {
            nextSpanStart = m_layout.TrackDistance;
        }

        // Example: prevSpanDist 3 and nextSpanDist -1 give 3/4 = 0.75; with spans starting at 100
        // and 140, this adds 30.
        TrackDistance += (prevSpanDist / (prevSpanDist - nextSpanDist)) * (nextSpanStart - prevSpanStart);
        // Equal distances to both spans divide by zero; an infinite result is reset to 0.
        if( float.IsInfinity( TrackDistance ) ) {
            TrackDistance = 0;
        }
    }

    public void SetDriver(DriverCard driverCard) {
        m_driver = driverCard;

        // The two fixed test identifiers use the stats of the max and min preset loadouts; any
        // other driver's stats come from its card.
        if( driverCard.GUID == "TESTING_MAX" ) {
            m_driverStats = CarStats.MaxLoadout().m_driver1;
        } else if( driverCard.GUID == "TESTING_MIN" ) {
            m_driverStats = CarStats.MinLoadout().m_driver1;
        } else {
            m_driverStats = driverCard.ToStats();
        }

    }

    public Vector3 GetCameraFollowPos() {
        return transform.position;
    }

    /// <summary>
    /// Fits new tyres outside a pit stop: the wear is reset and no next tyre choice is pending, but
    /// the stop count and tyre history are unchanged.
    /// </summary>
    public void SetTyres( ETyreType tyreType ) {
        CurrentTyres = tyreType;
        NextPitTyres = ETyreType.None;
        TyreCondition = 1f;
    }
    
    /// <summary>
    /// Fitting tyres at a stop resets the wear, clears the pit flag, adds one to the stop count,
    /// appends to the tyre history, and tries to use any boost.
    /// </summary>
    public void PitStop(ETyreType tyreType) {
        CurrentTyres = tyreType;
        NextPitTyres = ETyreType.None;
        TyreCondition = 1f;
        PittingThisLap = false;
        ++NumPitStops;

        m_tyres.Add( (int)CurrentTyres );

        if ( Boost != null ) {
            Boost.TryUse();
        }
    }

    /// <summary>
    /// Resetting the timer holds back the fuel warnings for 5 seconds after a style change.
    /// </summary>
    public void SetDrivingStyle( EDrivingStyle drivingStyle ) {
        DrivingStyle = drivingStyle;
        m_drivingStyleTime = 0f;
    }

    /// <summary>
    /// The safety car counts as visible whenever it is on track; other cars count as visible when
    /// either the body mesh or the sprite is rendered.
    /// </summary>
    public bool IsVisible {
        get {
            if ( IsSafetyCar ) {
                return Game.Race.IsSafetyCarOnTrack;
            }
            return m_bodyMesh.isVisible || m_carSprites.isVisible;
        }
    }

    public string RaceRankString {
        get {
            // Index 0 is empty so that a rank maps straight to its label; ranks 1–34 have labels.
            string[] ranks = { string.Empty, "1st", "2nd", "3rd", "4th", "5th", "6th", "7th", "8th", "9th", "10th", "11th", "12th", "13th", "14th", "15th", "16th", "17th", "18th", "19th", "20th", "21st", "22nd", "23rd", "24th", "25th", "26th", "27th", "28th", "29th", "30th", "31st", "32nd", "33rd", "34th" };
            return ranks[RaceRank];
        }
    }

    /// <summary>
    /// The fuel range uses the current tyres in any case, along with the driver and boost fuel
    /// multipliers.
    /// </summary>
    public float GetFuelRangeMeters(EDrivingStyle drivingStyle) {
        return m_rules.GetFuelRangeMeters( CurrentTyres, drivingStyle, GetDriverFuelScale(), GetBoostFuelScale() );
    }

    public float GetTyreRangeMeters(ETyreType tyreType, EDrivingStyle drivingStyle) {
        return m_rules.GetTyreRangeMeters(tyreType, drivingStyle, GetDriverTyreWearScale(), GetBoostTyreWearScale());
    }

    /// <summary>
    /// The rules' table value for the driver's fuel use is added to 1, so a table value of 0 leaves
    /// the range unscaled.
    /// </summary>
    protected float GetDriverFuelScale() {
        return 1 + m_rules.DriverFuelUseScale.Get( m_driver.FuelUse );
    }

    protected float GetDriverTyreWearScale() {
        return 1 + m_rules.DriverTyreWearScale.Get( m_driver.TyreUse );
    }

    /// <summary>
    /// A boost changes fuel use only while it is active.
    /// </summary>
    protected float GetBoostFuelScale() {
        return 1 + ( Boost != null && Boost.IsActive ? Boost.FuelUseModifier : 0 );
    }

    /// <summary>
    /// A boost changes tyre wear only while it is active.
    /// </summary>
    protected float GetBoostTyreWearScale() {
        return 1 + ( Boost != null && Boost.IsActive ? Boost.TyreUseModifier : 0 );
    }
}

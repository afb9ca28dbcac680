/*
 * Simulates one race car as a 2D rigid body that follows a rolling window of upcoming track spans.
 * Each race tick, RaceUpdate marks other cars in that window (UpdateObstacles), bends the planned
 * line around them (AvoidObstacles), sets throttle, brake and steering (UpdateDriving) and runs
 * strategy, wear and breakdown checks. UpdatePhysicsA turns the inputs into tyre forces, and
 * UpdatePhysicsB moves the car. The racing-line array is the shared state: it shifts by one span
 * when the car passes its first entry, and that is when laps, sectors, pit entries and safety-car
 * changes fire. Init must run before any Setup method.
 */
using System;
using Zalnovia;
using System.Collections.Generic;
using System.Linq;
using UnityEngineNetStandard;
using Vector2 = UnityEngineNetStandard.HVector2;
using Vector3 = UnityEngineNetStandard.HVector3;
using Quaternion = UnityEngineNetStandard.HQuaternion;
using Mathf = UnityEngineNetStandard.HMathf;

namespace QuaroLia
{
    /// <summary>
    /// Every per-car system lives in this class: physics state, the racing-line window, AI choices,
    /// tyre, fuel and damage condition, and lap timing. CarIndex comes from RegisterCar in Init and
    /// is also a bit position in the uint car masks read from spans. Shifts such as 1u &lt;&lt;
    /// carIndex give distinct bits only for indices 0 to 31, the same size as the 32-entry
    /// openCarRacingLineIndex.
    /// </summary>
    public class ServerCar
        : ICar
    {
        /// <summary>
        /// Breakdown lifecycle. resetState starts ordinary cars in WaitingToBreakDown and the
        /// safety car in CantBreakDown. breakdown() moves a car to BrokenDown, and
        /// SetPitStopProfile repairs a broken car into CantBreakDown. UpdateBreakdowns and the
        /// sector roll in finishSector act only in WaitingToBreakDown, so a repaired car is not
        /// scheduled to fail again until the next reset.
        /// </summary>
        private enum EBreakdownState
        {
            WaitingToBreakDown,
            BrokenDown,
            CantBreakDown
        }

        /// <summary>
        /// Track distance at which a scheduled breakdown fires; the float.MaxValue set in
        /// resetState means none is scheduled.
        /// </summary>
        public float BreakdownDistance { get { return m_carBreakdownDistance; } }
        public bool IsBrokenDown { get { return m_breakdownState == EBreakdownState.BrokenDown; } }
        /// <summary>
        /// Set only by Crash. Running out of fuel retires the car through RunOutOfFuel without
        /// setting this, so Retired is the wider test.
        /// </summary>
        public bool Crashed { get; private set; }

        /// <summary>
        /// Car footprint in metres. It sizes the collision box (carBoxPlanes), the corner
        /// positions, the wheel bind positions and the moment of inertia in resetPhysics. Several
        /// gap thresholds in UpdateObstacles are multiples of it, for example 6.318 = 1.3 × 4.86.
        /// </summary>
        public const float kCarLength = 4.86f;
        public const float kCarWidth = 1.94f;
        /// <summary>
        /// Half extents used as offsets from the centre: 2.43 m forward and back, 0.97 m to each
        /// side.
        /// </summary>
        public const float kCarHalfLength = kCarLength * 0.5f;
        public const float kCarHalfWidth = kCarWidth * 0.5f;

        /// <summary>
        /// Speed threshold in metres per second (70 m/s is 252 km/h). A span whose MaxSpeed is
        /// lower counts as a corner for OnStraight.
        /// </summary>
        public const float k_cornerMaxSpeed = 70f;
        /// <summary>
        /// Target speed chosen in each UpdateDriving call from the next span. It is then reduced
        /// for consistency, the pit lane, the safety car and any car being followed.
        /// </summary>
        public float MaxSpeed { get; private set; }
        /// <summary>
        /// True when no span among the next few has MaxSpeed under 70 m/s. It looks 6 spans ahead
        /// when the current target is already below 70 and 3 otherwise, so a car still in a corner
        /// needs a longer clear stretch to count as on a straight. Example: MaxSpeed 50 with span 5
        /// at 65 gives false; MaxSpeed 80 with the same line checks only spans 0 to 2.
        /// </summary>
        public bool OnStraight { get { return doesRacingLineSpeedGoBelow(k_cornerMaxSpeed, MaxSpeed < k_cornerMaxSpeed ? 6 : 3) == false; } }

        /// <summary>
        /// Congestion above this value (two or more other cars in the first two spans of the
        /// window) marks the car as Congested.
        /// </summary>
        public const int k_highCongestionThreshold = 1;

        /// <summary>
        /// Size of the racing-line window; resetState allocates the array with this many upcoming
        /// spans.
        /// </summary>
        protected const int kRacingLineSpansCount = 30;
        /// <summary>
        /// Lift coefficient used in CalculateDownforce: load = 0.5 × 1.8 × scale × v², plus the
        /// car's weight.
        /// </summary>
        protected const float kCoefficientOfLift = 1.8f;
        /// <summary>
        /// Pit-lane speed limit in m/s: 41.666 m/s is 150 km/h. UpdateDriving applies it when the
        /// span after the next ends in a slow pit-lane point, and uses it as the limit for
        /// lookahead span 4 when that span enters such a zone.
        /// </summary>
        protected const float kPitLaneMaxSpeed = 41666.668f / 1000f;
        /// <summary>
        /// The same 150 km/h value, used to cap MaxSpeed while the race's safety car is active,
        /// unless the pit-lane cap already applied.
        /// </summary>
        protected const float kSafetyActiveMaxSpeed = 41.666668f;
        /// <summary>
        /// Corners tighter than a 60 m radius use the narrow-corner aero scale in
        /// GetMaxSpeedForCorner; wider corners use the wide-corner scale.
        /// </summary>
        protected const float kLowSpeedCornerRadius = 60f;
        /// <summary>
        /// Vertical component of the wheel bind positions set in setupWheels. It is zero for both
        /// car types, so wheel heights come only from the track spans.
        /// </summary>
        protected const float carWheelHeight = 0.0f;
        protected const float safetyCarWheelHeight = 0.0f;
        /// <summary>
        /// Steering lookahead is speed × 0.35 s with a floor of 7 m. At 40 m/s the target is 14 m
        /// ahead; below 20 m/s it stays at 7 m.
        /// </summary>
        protected const float kSteeringLookAheadScale = 0.35f;
        protected const float kSteeringLookAheadMinDist = 7f;

        /// <summary>
        /// Sign pairs (right, forward) for the four body corners: 0 front-right, 1 rear-right, 2
        /// front-left, 3 rear-left. GetWorldCorner scales them by the half width and half length.
        /// </summary>
        protected static Vector2[] cornerSigns = new Vector2[4]
        {
            new Vector2(1.0f, 1.0f),
            new Vector2(1.0f, -1.0f),
            new Vector2(-1.0f, 1.0f),
            new Vector2(-1.0f, -1.0f)
        };

        /// <summary>
        /// Car component strengths mapped through the race rules in
        /// updateStatsBasedOnEquippedCards, and returned unchanged by the GetCarComponent*
        /// accessors. Acceleration and top speed shorten the acceleration-table times, deceleration
        /// shortens the braking times, grip multiplies tyre friction, and the corner scales
        /// multiply corner speeds.
        /// </summary>
        protected struct CarFactors
        {
            public float TopSpeed;
            public float Acceleration;
            public float Deceleration;
            public float NarrowCornersSpeedScale;
            public float Grip;
            public float WideCornersSpeedScale;
            public float PitStopTime;
        }

        /// <summary>
        /// Driver abilities mapped through the race rules. FuelUseScale, TyreWearScale and
        /// WetnessScale are offsets: their accessors return 1 + value, so 0 means neutral.
        /// </summary>
        protected struct DriverFactors
        {
            public float OvertakeSmoothness;
            public float LapTimeConsistency;
            public float OvertakingSpeedDelta;
            public float BlockingAggressiveness;
            public float FuelUseScale;
            public float TyreWearScale;
            public float WetnessScale;
        }

        private ETeamOrders m_currentTeamOrders;

        protected DriverFactors m_driverFactors;
        protected CarFactors m_carFactors;
        /// <summary>
        /// TrackDistance at which UpdateBreakdowns calls breakdown(). checkForBreakdowns sets it 50
        /// m beyond the current distance.
        /// </summary>
        protected float m_carBreakdownDistance;
        /// <summary>
        /// Passed to the CarStats component getters. It is 1 for a healthy car, the rules'
        /// DegradationFactor after a breakdown, and 1 again after the repair in SetPitStopProfile.
        /// </summary>
        protected float m_carBreakdownFactor;
        private EBreakdownState m_breakdownState;
        /// <summary>
        /// Backing flag for PittingThisLap. Change it through the property so the racing line is
        /// rebuilt.
        /// </summary>
        protected bool m_doPitStop;
        /// <summary>
        /// Seconds to hold still while the teammate occupies the shared pit spot. It is set to the
        /// teammate's remaining stop time plus 0.4 s and counted down in RaceUpdate. While positive
        /// it forces m_hardStop and pauses stuck detection.
        /// </summary>
        protected float m_isWaitingForOtherCarToPit;
        /// <summary>
        /// Seconds left stationary in the pit box, 0 when not stopped. StartPitting sets it from
        /// GetPitStopTime and UpdateDriving counts it down. The safety car parks with
        /// float.MaxValue, which UpdateDriving does not decrement; UpdateAI clears it to release
        /// the car.
        /// </summary>
        public float m_doingPitStop { get; protected set; }
        /// <summary>
        /// Tyres fitted at the next SetPitStopProfile. ETyreType.None keeps the current set, and
        /// None is written back after the tyres are fitted.
        /// </summary>
        private ETyreType m_nextPitTyres;

        //Condition
        protected float m_health;
        /// <summary>
        /// Seconds during which takeDamage ignores hits after one lands. RaceUpdate counts it down,
        /// and its Max clamp lets it reach exactly 0, which takeDamage requires.
        /// </summary>
        protected float m_damageCooldown;
        /// <summary>
        /// Pit stops made since resetState, incremented in SetPitStopProfile.
        /// </summary>
        protected int m_numPitStops;

        //Qualifying
        public bool IsQualifying { get; private set; }
        public bool m_autoQualifying;

        //Physics
        protected Vector2 m_position;
        protected Vector2 m_velocity;
        protected Vector2 m_momentum;
        /// <summary>
        /// Despite its name, m_acceleration collects raw forces during a step
        /// (ApplyWorldForceAtWorldPos adds them). UpdatePhysicsA integrates it into m_momentum, and
        /// velocity is then momentum times the inverse mass.
        /// </summary>
        protected Vector2 m_acceleration;

        /// <summary>
        /// Mass in kg, set to 700 by resetPhysics. The inverse values are cached because velocities
        /// are rebuilt from momentum after every impulse.
        /// </summary>
        protected float m_mass;
        protected float m_invMass;
        /// <summary>
        /// Heading in radians. Forward = (sin yaw, cos yaw), so yaw 0 faces +y in the 2D plane,
        /// which maps to world z.
        /// </summary>
        protected float m_yaw;
        protected float m_yawVelocity;
        /// <summary>
        /// Angular momentum about the vertical axis; m_yawVelocity is rebuilt from it as
        /// m_yawMomentum × m_invInertia.
        /// </summary>
        protected float m_yawMomentum;
        /// <summary>
        /// Torque collected for the current physics step by ApplyWorldForceAtWorldPos, and cleared
        /// at the start of UpdatePhysicsA.
        /// </summary>
        protected float m_yawAcceleration;
        /// <summary>
        /// Moment of inertia of a uniform 700 kg rectangle, m(w² + l²)/12, about 1597 kg·m².
        /// </summary>
        protected float m_inertia;
        protected float m_invInertia;
        /// <summary>
        /// Position for output: x and z come from the 2D position, and y is the mean wheel height
        /// from UpdateTransforms or the height of the teleport target.
        /// </summary>
        public Vector3 TransformPosition;
        /// <summary>
        /// Physics time not yet used by UpdateTransforms. UpdatePhysicsA adds dt, and
        /// UpdateTransforms subtracts it and uses the difference to extrapolate the pose.
        /// </summary>
        protected float m_physTime;

        /// <summary>
        /// Per-wheel state. m_bindPos is the local offset from the car centre (x right, z forward).
        /// m_surface selects the friction row in GetTyreFriction. m_skid is the tyre force that
        /// exceeded grip in the last UpdatePhysicsA.
        /// </summary>
        public struct Wheel
        {
            public Vector3 m_posWorld;
            public Vector3 m_bindPos;
            public WheelSurface m_surface;
            public float m_skid;
            public float m_roll;
            public Quaternion m_rotation;
            public float m_radius;
            public bool m_onKerb;
            public bool m_front;
        }

        /// <summary>
        /// Wheel order is fixed by setupWheels: 0 front-right, 1 front-left, 2 rear-right, 3
        /// rear-left. UpdatePhysicsA and WheelUpDirection rely on this order.
        /// </summary>
        protected Wheel[] m_wheels = new Wheel[4];
        /// <summary>
        /// Scratch buffers reused by CollideWithCar for one car's corners in world space and in the
        /// other car's frame; each call overwrites them.
        /// </summary>
        protected Vector2[] cornerWorld = new Vector2[4];
        protected Vector2[] cornerLocal = new Vector2[4];

        //Driving
        protected float m_accelerator;
        protected float m_brake;
        /// <summary>
        /// Steering input in −1..1. It is multiplied by kSteeringLimit (45°) to turn the front
        /// wheels in ForwardSteered and RightSteered.
        /// </summary>
        protected float m_steering;
        public bool IsBraking { get { return m_brake > 0; } }

        /// <summary>
        /// When set, UpdatePhysicsA zeroes linear and angular momentum instead of applying tyre
        /// forces. UpdateDriving sets it while the car is pitting, waiting or garaged.
        /// </summary>
        protected bool m_hardStop;
        protected const float kSteeringLimit = 45f * Mathf.Deg2Rad;
        public float AccelerateFactor { get { return m_accelerator; } }
        public float BrakeFactor { get { return m_brake; } }
        public float Steering { get { return m_steering; } }

        /// <summary>
        /// One planned step of the racing-line window. Line is the lateral position across the span
        /// as a fraction, 0 at the left edge and 1 at the right, matching the left-to-right
        /// projection in UpdateObstacles. Time is seconds to reach the span at current speed.
        /// MaxSpeed is the corner limit from GetMaxSpeedForCorner. Blocked records which lateral
        /// sections other cars occupy.
        /// </summary>
        public struct RacingSpan
        {
            public SpanBlockers Blocked;
            public float Time;
            public float Line;
            public short TrackSpan;
            public float MaxSpeed;
        }

        /// <summary>
        /// Occupancy mask for one span. The width is cut into 12 lateral sections (64 / 5 bits).
        /// Each field holds a car index plus one, so a zero field reads as −1 (empty), and car
        /// indices 0 to 30 fit in a field.
        /// </summary>
        public struct SpanBlockers
        {
            ulong bits;
            const int bitsPerCar = 5;
            /// <summary>
            /// 32 possible field values, so the field mask is 31.
            /// </summary>
            const int maxCarCount = 1 << bitsPerCar;

            public void Clear()
            {
                bits = 0;
            }

            public bool IsClear
            {
                get
                {
                    return bits == 0;
                }
            }

            /// <summary>
            /// Number of the 12 sections that hold a car; a pit-garage mask counts all of them.
            /// </summary>
            public int numBlockedSections
            {
                get
                {
                    int retVal = 0;

                    for (int i = 0; i < Count; i++)
                    {
                        if (this[i] >= 0) retVal++;
                    }

                    return retVal;
                }
            }

            /// <summary>
            /// 64 / 5 = 12 sections; bits 60 to 63 belong to no section.
            /// </summary>
            public int Count { get { return 64 / bitsPerCar; } }
            /// <summary>
            /// Reads or writes section i as a car index, where −1 means empty.
            /// </summary>
            public int this[int i]
            {
                get
                {
                    // Example: the value 8 stored in bits 10..14 makes this[2] return 7.
                    return (int)((bits >> (i * bitsPerCar)) & (maxCarCount - 1)) - 1;
                }
                set
                {
                    // Clears the 5-bit field, then stores value + 1. Writing 7 to section 2 places
                    // 8 << 10; writing −1 stores 0 and empties the section.
                    bits = (bits & ~((ulong)(maxCarCount - 1) << (i * bitsPerCar))) | ((ulong)(value + 1) << (i * bitsPerCar));
                }
            }

            /// <summary>
            /// Marker for spans next to this car's pit box: every bit set. Ordinary writes of car
            /// indices up to 30 cannot produce it, because they leave bits 60..63 clear.
            /// </summary>
            public bool IsPitGarage { get { return bits == ulong.MaxValue; } set { bits = value ? ulong.MaxValue : 0; } }

            /// <summary>
            /// Bitwise union with another span's mask. After merging, a field only says reliably
            /// whether its section is occupied, because two different indices ORed together form a
            /// third. pickCarToGetBlockedBy and pickCarToSlowDownFor therefore read car indices
            /// from an unmerged span.
            /// </summary>
            public void Merge(SpanBlockers other)
            {
                bits |= other.bits;
            }

            public bool IsGapClear(int width, int line)
            {
                bool gapIsClear = true;

                for (int i = 0; i < width; i++)
                {
                    if (this[line - i] >= 0)
                    {
                        gapIsClear = false;
                        break;
                    }
                }

                return gapIsClear;
            }
        }

        /// <summary>
        /// A car counts as qualified once it has recorded any run, real or faked.
        /// </summary>
        public bool DidQualify
        {
            get
            {
                return NumQualifyingRuns > 0;
            }
        }

        public bool HasRacingSpline { get { return m_racingLine != null; } }
        /// <summary>
        /// Window of upcoming spans; index 0 is the next span the car will reach. UpdateDriving
        /// shifts it down by one when that span is passed and appends a new tail, and
        /// UpdateObstacles and AvoidObstacles rewrite Blocked and Line in place. It is null until
        /// resetState allocates it.
        /// </summary>
        public RacingSpan[] m_racingLine;
        /// <summary>
        /// The span most recently passed (the old index 0). Its Line is kept so that
        /// smoothRacingLine and the distance interpolation have a point behind the car.
        /// </summary>
        protected RacingSpan m_passedLine;
        /// <summary>
        /// The track span passed before m_passedLine, exposed as PrevPrevSpan.
        /// </summary>
        protected int m_passedPassedTrackSpan;
        /// <summary>
        /// Lap counter: 0 on the grid and 1 after the first start-line crossing. FinishedRace
        /// compares it with LapCount, and ForfeitRace moves it past LapCount.
        /// </summary>
        protected int m_lap;
        protected float m_lapTime;
        protected float m_lastLapTime;
        public int DriverIndex { get; protected set; }
        /// <summary>
        /// Distance covered over the whole race: completed laps × track length plus the position
        /// within the lap, from UpdateTrackSpeedAndDistance.
        /// </summary>
        public float TrackDistance { get; protected set; }
        /// <summary>
        /// Distance from the start line within the current lap; GetLapDistToOtherCar uses it for
        /// gaps between cars.
        /// </summary>
        public float LapDistance { get; protected set; }
        /// <summary>
        /// Velocity projected on the direction from the passed span's centre to the next span's
        /// centre; negative when moving backwards along the track.
        /// </summary>
        public float TrackSpeed { get; protected set; }
        protected AITrackPoint MyPitStopPoint;
        /// <summary>
        /// Index of MyPitStopPoint in the layout's TrackPoints list. UpdateDriving treats index
        /// MyPitStopPointIndex − 1 as the point just before the box.
        /// </summary>
        protected int MyPitStopPointIndex;
        public AITrackPoint.EType MyPitStopType = AITrackPoint.EType.PitPlayer1;

        /// <summary>
        /// 1000 s serves as a "no time yet" value that any real lap beats.
        /// </summary>
        public float BestLapTime { get; private set; } = 1000f;
        public float BestQualifyingLapTime { get; protected set; } = 1000f;
        /// <summary>
        /// 99 means unset; SetupRace replaces it with CarIndex before placing the car on the grid.
        /// </summary>
        protected int m_qualifyingRank = 99;
        protected int m_raceRank = 99;
        protected int m_carIndex = -1;
        /// <summary>
        /// Seconds left on the m_carToBlock choice. The car behind sets it to 0.5 each time it
        /// picks this car, and RaceUpdate clears m_carToBlock when it runs out.
        /// </summary>
        public float m_carToBlockTime;
        /// <summary>
        /// Lateral line chosen while blocking, or 1000 when not blocking; read only by
        /// BlockingPositionInSpan.
        /// </summary>
        protected float m_blockingLine;
        protected bool m_retired;
        protected bool m_inGarage;
        /// <summary>
        /// Countdown after retiring. When it reaches 0 the car is moved to the garage and
        /// RemovedFromTrack becomes true.
        /// </summary>
        protected float m_retiredRemoveDelay;
        public float m_pullOver;
        /// <summary>
        /// Short hold that a car behind in the pit lane sets to 0.1 s. When this car's stop time
        /// runs out, UpdateDriving restarts the stop from this value, so the car stays parked while
        /// it keeps being refreshed.
        /// </summary>
        public float m_pitWait;
        /// <summary>
        /// Positive while an AIBot is in an attack burst. It keeps counting down past zero, and
        /// UpdateAI uses the negative time as the cooldown before the next burst.
        /// </summary>
        protected float m_overtakeTimer;
        /// <summary>
        /// Seconds spent in the current driving style; reset when the style changes.
        /// </summary>
        protected float m_drivingStyleTime;
        protected float m_moveBackToPitsDelay;
        /// <summary>
        /// Time spent on the throttle below 3 m/s. UpdateStuck crashes the car once this passes the
        /// rules' limit.
        /// </summary>
        protected float m_stuckTime;
        protected EDrivingStyle m_prevDrivingStyle;

        /// <summary>
        /// Car ahead whose speed this car is matching. pickCarToSlowDownFor chooses it, and
        /// AvoidObstacles clears it at the start of each tick.
        /// </summary>
        public ServerCar m_slowDownForCar;
        /// <summary>
        /// Car ahead that this car cannot pass yet; UpdateAI uses it when deciding on an attack
        /// burst.
        /// </summary>
        public ServerCar m_carToOvertake;
        /// <summary>
        /// Car behind that this car is blocking. That car's pickCarToGetBlockedBy assigns it, and
        /// it expires through m_carToBlockTime.
        /// </summary>
        public ServerCar m_carToBlock;

        public CarStats CarStats { get { return m_stats; } }
        protected ServerRace m_race;
        protected TrackLayout m_layout { get { return m_race.TrackLayout; } }
        protected CarStats m_stats;

        /// <summary>
        /// narrowestSpan and trafficSpeed are recomputed by UpdateObstacles each tick.
        /// </summary>
        private float narrowestSpan;
        private float trafficSpeed;
        /// <summary>
        /// Only cars within the first two spans of the window count toward Congestion.
        /// </summary>
        private const int k_congestionSpansAhead = 2;
        /// <summary>
        /// For each other car being followed, the index into that car's racing line to copy for the
        /// next span of this car's window, or −1 when not following. UpdateObstacles resets every
        /// entry to −1 at its start.
        /// </summary>
        protected int[] openCarRacingLineIndex = new int[32];

        /// <summary>
        /// Aero setup in 0..1: 0 uses the rules' TightCorners downforce and drag, 1 the
        /// LongStraights values.
        /// </summary>
        private float m_aero = 0.5f;
        /// <summary>
        /// Gearing setup in 0..1, interpolating the acceleration table between GearingAccel and
        /// GearingSpeed.
        /// </summary>
        private float m_gearing = 0.5f;
        private ETyreType m_currentTyres = ETyreType.Soft;
        private EDrivingStyle m_currentDrivingStyle = EDrivingStyle.Neutral;
        /// <summary>
        /// Fractions of a full tyre set and a full tank, in 0..1. Tyre condition 0 applies the
        /// worn-tyre corner factor, and GetChanceOfBreakdownPerLap reads the condition.
        /// </summary>
        private float m_tyreCondition = 1f;
        private float m_fuel = 1f;
        /// <summary>
        /// Tuning recorded on the first qualifying run; SetBestLapTuningProfile restores it and
        /// CopyProfile copies it to another car.
        /// </summary>
        protected ETyreType m_bestLapTyres = ETyreType.Soft;
        protected float m_bestLapAerodynamicsFactor = 0.5f;
        protected float m_bestLapGearingFactor = 0.5f;

        public int CarIndex { get { return m_carIndex; } }
        public int QualifyingRank { get { return m_qualifyingRank; } set { m_qualifyingRank = value; } }
        public int RaceRank { get { return m_raceRank; } set { m_raceRank = value; } }

        /// <summary>
        /// Points for the current race rank, from the rules' table.
        /// </summary>
        public int Score
        {
            get
            {
                return m_race.Rules.GetScoreForRank(RaceRank);
            }
        }

        /// <summary>
        /// DriverIndex 0 selects driver 1 of the car stats; any other index selects driver 2.
        /// </summary>
        public DriverStats Driver { get { return DriverIndex == 0 ? m_stats.m_driver1 : m_stats.m_driver2; } }
        public string DriverGUID { get { return Driver.GUID; } }
        public ECarType Type { get; set; }
        public Team Team { get; set; }
        public int TeamIndex { get; set; }
        public BoostRaceData Boost { get; set;  }
        public bool Retired { get { return m_retired; } }
        /// <summary>
        /// True once a retired car's removal delay has run down to exactly 0; RaceUpdate then skips
        /// the car.
        /// </summary>
        public bool RemovedFromTrack { get { return m_retired && m_retiredRemoveDelay == 0; } }
        /// <summary>
        /// Number of RaceUpdate calls since the last resetPhysics.
        /// </summary>
        public int NumTicks { get; private set; }

        /// <summary>
        /// True once the lap counter passes LapCount, that is, after the crossing that completes
        /// the final lap.
        /// </summary>
        public bool FinishedRace
        {
            get
            {
                return m_lap > m_race.LapCount;
            }
        }

        /// <summary>
        /// Marks the race as finished without driving it, by moving the lap counter one past
        /// LapCount.
        /// </summary>
        public void ForfeitRace()
        {
            m_lap = m_race.LapCount + 1;
        }

        /// <summary>
        /// English ordinal for ranks 1 to 14. Any other rank, including the unset 99, yields an
        /// empty string.
        /// </summary>
        public string RaceRankString
        {
            get
            {
                string strRank = string.Empty;
                switch ( m_raceRank )
                {
                    case 1:
                        strRank = "1st";
                        break;
                    case 2:
                        strRank = "2nd";
                        break;
                    case 3:
                        strRank = "3rd";
                        break;
                    case 4:
                        strRank = "4th";
                        break;
                    case 5:
                        strRank = "5th";
                        break;
                    case 6:
                        strRank = "6th";
                        break;
                    case 7:
                        strRank = "7th";
                        break;
                    case 8:
                        strRank = "8th";
                        break;
                    case 9:
                        strRank = "9th";
                        break;
                    case 10:
                        strRank = "10th";
                        break;
                    case 11:
                        strRank = "11th";
                        break;
                    case 12:
                        strRank = "12th";
                        break;
                    case 13:
                        strRank = "13th";
                        break;
                    case 14:
                        strRank = "14th";
                        break;
                }

                return strRank;
            }
        }

        /// <summary>
        /// Cumulative seconds to reach 0, 100, 200, 300 and 400 km/h; GetMaxAcceleration uses the
        /// difference between neighbouring entries. updateStatsBasedOnEquippedCards replaces the
        /// defaults.
        /// </summary>
        public float[] AccelSpeedTime { get { return m_accelSpeedTime; } }
        protected float[] m_accelSpeedTime = new float[] { 0, 2.4f, 4.4f, 8.4f, 15f };

        /// <summary>
        /// Same layout for braking. GetMaxDeceleration also reads the difference between
        /// neighbouring entries, which updateStatsBasedOnEquippedCards fills from the rules'
        /// braking times divided by the braking scale.
        /// </summary>
        protected float[] m_decelSpeedTime = new float[] { 0, 1f, 2f, 3f, 4f };
        /// <summary>
        /// Drag divides maximum acceleration and multiplies maximum deceleration; it is set from
        /// the aero setup.
        /// </summary>
        protected float m_dragScale = 1f;
        /// <summary>
        /// Multiplies the lift term of CalculateDownforce. It comes from the aero setup, or is 0.2
        /// for the safety car.
        /// </summary>
        protected float m_downForceScale = 1f;
        /// <summary>
        /// Copy of the gearing that updateAccelerationScale reads; updateStatsBasedOnEquippedCards
        /// refreshes it from m_gearing.
        /// </summary>
        protected float m_accelFactor = 0.5f;

        public bool IsPlayer
        {
            get
            {
                return (Type == ECarType.Player);
            }
        }

        public bool IsPlayerOrRival
        {
            get
            {
                // Both player-controlled cars and AIBot rivals pass this test.
                return Type == ECarType.Player || Type == ECarType.AIBot;
            }
        }

        /// <summary>
        /// Finds this car's pit box. The team index picks the pit point type (0 gives PitPlayer1, 1
        /// gives PitPlayer2, 2 gives PitTeam1 and so on, clamped to the table), or PitSafety for
        /// the safety car. The first track point of that type is stored with its list index. The
        /// method throws when the layout, its points or a matching point is missing, so resetState
        /// fails on a track without the needed pit box.
        /// </summary>
        protected void assignPitStop()
        {
            AITrackPoint.EType[] tab = new AITrackPoint.EType[]
            {
                AITrackPoint.EType.PitPlayer1,
                AITrackPoint.EType.PitPlayer2,
                AITrackPoint.EType.PitTeam1,
                AITrackPoint.EType.PitTeam2,
                AITrackPoint.EType.PitTeam3,
                AITrackPoint.EType.PitTeam4,
                AITrackPoint.EType.PitTeam5,
                AITrackPoint.EType.PitTeam6,
                AITrackPoint.EType.PitTeam7,
                AITrackPoint.EType.PitTeam8,
                AITrackPoint.EType.PitTeam9,
                AITrackPoint.EType.PitTeam10
            };

            if ( IsSafetyCar )
            {
                MyPitStopType = AITrackPoint.EType.PitSafety;
            }
            else
            {
                // The clamp maps out-of-range teams to the ends of the table: TeamIndex 15 gets
                // PitTeam10 and −1 gets PitPlayer1.
                MyPitStopType = tab[Mathf.Clamp( TeamIndex, 0, tab.Length - 1 )];
            }

            MyPitStopPoint = null;
            MyPitStopPointIndex = 0;
            if ( m_layout == null )
            {
                throw new System.Exception( string.Format( "Car {0}({1}) failed to find pit stop point index because layout is null in (track {2})", CarIndex, Type, m_race.TrackGuid ) );
            }

            if ( m_layout.TrackPoints == null )
            {
                throw new System.Exception( string.Format( "Car {0}({1}) failed to find pit stop point index because layout has no track points (track {2})", CarIndex, Type, m_race.TrackGuid ) );
            }

            // MyPitStopPointIndex counts the points skipped, so after the break it is the matching
            // point's index in TrackPoints.
            foreach ( var trackPoint in m_layout.TrackPoints )
            {
                if ( trackPoint.Type == MyPitStopType )
                {
                    MyPitStopPoint = trackPoint;
                    break;
                }
                MyPitStopPointIndex++;
            }

            if ( MyPitStopPoint == null )
            {
                throw new System.Exception( string.Format( "Car {0} failed to find pit stop point type {1} in track {2}", CarIndex, MyPitStopType, m_race.TrackGuid ) );
            }
        }

        /// <summary>
        /// Converts the driver's and car's ratings into per-race factors through the rules' ranges,
        /// then derives the drag, downforce, acceleration and braking tables that the physics
        /// reads. Cars of type None keep their previous factors. The component getters receive
        /// m_carBreakdownFactor, so a degraded car gets lower values whenever this runs.
        /// </summary>
        public void updateStatsBasedOnEquippedCards()
        {
            GameRules rules = m_race.Rules;

            if ( Type != ECarType.None )
            {
                m_driverFactors.LapTimeConsistency = rules.DriverLapTimeConsistencyRange.Get( Driver.Smoothness );
                m_driverFactors.OvertakeSmoothness = rules.DriverSmoothnessScale.Get( Driver.Smoothness );
                m_driverFactors.OvertakingSpeedDelta = rules.DriverOvertakingSpeedDelta.Get( Driver.Overtaking );
                m_driverFactors.BlockingAggressiveness = rules.DriverBlockingAggressiveness.Get( Driver.Blocking );
                m_driverFactors.FuelUseScale = rules.DriverFuelUseScale.Get( Driver.FuelUse );
                m_driverFactors.TyreWearScale = rules.DriverTyreWearScale.Get( Driver.TyreUse );
                m_driverFactors.WetnessScale = rules.DriverWetnessGripScale.Get( Driver.WetnessAbility );

                m_carFactors.TopSpeed = rules.ComponentPowerTopSpeed.Get( m_stats.Power( m_carBreakdownFactor ) );
                m_carFactors.Acceleration = rules.ComponentPowerAcceleration.Get( m_stats.Power( m_carBreakdownFactor ) );
                m_carFactors.NarrowCornersSpeedScale = rules.ComponentAeroNarrowCornersSpeed.Get( m_stats.Aero( m_carBreakdownFactor ) );
                m_carFactors.WideCornersSpeedScale = rules.ComponentAeroWideCornersSpeed.Get( m_stats.Aero( m_carBreakdownFactor ) );
                m_carFactors.Deceleration = rules.ComponentGripBraking.Get( m_stats.Grip( m_carBreakdownFactor ) );
                m_carFactors.Grip = rules.ComponentGripGrip.Get( m_stats.Grip( m_carBreakdownFactor ) );
                m_carFactors.PitStopTime = m_stats.PitStopTime();
            }

            // Gearing is copied before updateAccelerationScale reads m_accelFactor.
            m_accelFactor = m_gearing;
            // Aero 0 gives the tight-corner downforce and drag, 1 the long-straight values; aero
            // 0.25 lies a quarter of the way between them.
            m_downForceScale = Mathf.Lerp( rules.Downforce.TightCorners, rules.Downforce.LongStraights, m_aero );
            m_dragScale = Mathf.Lerp( rules.Drag.TightCorners, rules.Drag.LongStraights, m_aero );

            // The safety car gets a fixed table: 3 s to 100 km/h (about 9.3 m/s²), then about a
            // million seconds per band, which leaves almost no acceleration above 100 km/h. Its
            // downforce scale is fixed at 0.2.
            if ( IsSafetyCar )
            {
                m_accelSpeedTime[1] = 3f;
                m_accelSpeedTime[2] = 1000000f;
                m_accelSpeedTime[3] = 2000000f;
                m_accelSpeedTime[4] = 3000000f;

                m_downForceScale = 0.2f;
            }
            else
            {
                // All other cars build their table from gearing, driving style, components and
                // boost.
                updateAccelerationScale( rules, DrivingStyle );
            }

            // A braking scale above 1 shortens each band time, which raises GetMaxDeceleration in
            // that speed range.
            m_decelSpeedTime[1] = rules.Braking.Kph_100 / GetCarComponentBrakingScale();
            m_decelSpeedTime[2] = rules.Braking.Kph_200 / GetCarComponentBrakingScale();
            m_decelSpeedTime[3] = rules.Braking.Kph_300 / GetCarComponentBrakingScale();
            m_decelSpeedTime[4] = rules.Braking.Kph_400 / GetCarComponentBrakingScale();
        }

        /// <summary>
        /// Writes entries 1 to 4 of the acceleration table. Each entry interpolates by gearing
        /// between the rules' acceleration-oriented and speed-oriented times, is multiplied by the
        /// inverse driving-style power scale, and is divided by component and boost scales. The 100
        /// and 200 km/h entries use the acceleration scales, the 300 and 400 km/h entries the
        /// top-speed scales. Example: an interpolated 3.0 s with style scale 1, component scale 1.2
        /// and no boost becomes 2.5 s.
        /// </summary>
        private void updateAccelerationScale( GameRules rules, EDrivingStyle drivingStyle )
        {
            var accel = rules.GearingAccel;
            var speed = rules.GearingSpeed;
            // Inverted so that a style with a larger power scale shortens every band time.
            float drivingStylePowerScale = 1f / rules.DrivingStylePowerScale.GetValueForDrivingStyle( drivingStyle );
            m_accelSpeedTime[1] = Mathf.Lerp( accel.Kph_100, speed.Kph_100, m_accelFactor ) * drivingStylePowerScale / GetCarComponentAccelerationScale() / GetBoostAccelerationScale();
            m_accelSpeedTime[2] = Mathf.Lerp( accel.Kph_200, speed.Kph_200, m_accelFactor ) * drivingStylePowerScale / GetCarComponentAccelerationScale() / GetBoostAccelerationScale();
            m_accelSpeedTime[3] = Mathf.Lerp( accel.Kph_300, speed.Kph_300, m_accelFactor ) * drivingStylePowerScale / GetCarComponentTopSpeedScale() / GetBoostSpeedScale();
            m_accelSpeedTime[4] = Mathf.Lerp( accel.Kph_400, speed.Kph_400, m_accelFactor ) * drivingStylePowerScale / GetCarComponentTopSpeedScale() / GetBoostSpeedScale();
        }

        /// <summary>
        /// Restores the aero and gearing recorded on the first qualifying run; the tables change
        /// the next time updateStatsBasedOnEquippedCards runs.
        /// </summary>
        public void SetBestLapTuningProfile()
        {
            m_aero = m_bestLapAerodynamicsFactor;
            m_gearing = m_bestLapGearingFactor;
        }

        /// <summary>
        /// Copies another car's best-lap tuning. Its tyre choice is copied only when one was
        /// recorded, that is, not None.
        /// </summary>
        public void CopyProfile( ServerCar otherCar )
        {
            if ( otherCar.m_bestLapTyres != ETyreType.None )
            {
                m_currentTyres = otherCar.m_bestLapTyres;
            }

            m_aero = otherCar.m_bestLapAerodynamicsFactor;
            m_gearing = otherCar.m_bestLapGearingFactor;
        }

        /// <summary>
        /// Race time (ElapsedRealTime) at each sector or start-line crossing, not the length of
        /// each sector.
        /// </summary>
        protected List<float> m_sectorTimes = new List<float>();

        public int NumPitStops
        {
            get { return m_numPitStops; }
        }

        public int NumSectorTimes
        {
            get
            {
                return m_sectorTimes.Count;
            }
        }

        /// <summary>
        /// Returns 0 for sectors not reached yet.
        /// </summary>
        public float GetSectorTime( int sector )
        {
            return sector < m_sectorTimes.Count ? m_sectorTimes[sector] : 0;
        }

        /// <summary>
        /// The setter rebuilds the racing line only when the value changes, so the window is
        /// re-planned through getNextSpan with or without the pit lane.
        /// </summary>
        public bool PittingThisLap
        {
            get
            {
                return m_doPitStop;
            }
            set
            {
                if ( value != m_doPitStop )
                {
                    m_doPitStop = value;
                    RebuildRacingLine();
                }
            }
        }

        /// <summary>
        /// Decided by the track point at the end of the next span; false before the racing line
        /// exists.
        /// </summary>
        public bool InPitLane
        {
            get
            {
                if ( m_racingLine == null )
                {
                    return false;
                }
                else
                {
                    return m_layout.TrackPoints[m_layout.GetSpanEndTrackPoint( m_racingLine[0].TrackSpan )].IsPitLane;
                }
            }
        }

        /// <summary>
        /// True when any span in the window ends in a pit-lane point, so the car is in the pit lane
        /// or will enter it within the window.
        /// </summary>
        public bool InOrHeadingForPitLane
        {
            get
            {
                for ( int i = 0; i < m_racingLine.Length; i++ )
                {
                    if ( m_layout.TrackPoints[m_layout.GetSpanEndTrackPoint( m_racingLine[i].TrackSpan )].IsPitLane )
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Clamps out-of-range indices to the first or last span and logs them. Callers that walk
        /// another car's line with a running index get the window's end instead of an exception.
        /// </summary>
        public RacingSpan GetRacingLineSpan( int index )
        {
            if ( index < 0 )
            {
                Console.WriteLine( "Invalid racing line index {0}/{1}", index, m_racingLine.Length );
                return m_racingLine[0];
            }
            if ( index >= m_racingLine.Length )
            {
                Console.WriteLine( "Invalid racing line index {0}/{1}", index, m_racingLine.Length );
                return m_racingLine[m_racingLine.Length - 1];
            }
            return m_racingLine[index];
        }

        public Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }
        public Vector2 Velocity { get { return m_velocity; } }
        /// <summary>
        /// Magnitude of velocity in m/s regardless of heading; TrackSpeed is the along-track
        /// component.
        /// </summary>
        public float Speed { get { return m_velocity.Length(); } }
        public float Health { get { return m_health; } }
        public float Yaw { get { return m_yaw; } }
        /// <summary>
        /// Unit heading: yaw 0 gives (0, 1) and yaw 90° gives (1, 0).
        /// </summary>
        public Vector2 Forward { get { return new Vector2( Mathf.Sin( m_yaw ), Mathf.Cos( m_yaw ) ); } }
        public Vector3 ForwardVec3 { get { return new Vector3( Mathf.Sin( m_yaw ), 0, Mathf.Cos( m_yaw ) ); } }
        /// <summary>
        /// Heading of the steered front wheels, yaw plus steering × 45°. It throws on NaN, so a bad
        /// steering value stops the simulation instead of spreading into the physics.
        /// </summary>
        public Vector2 ForwardSteered
        {
            get
            {
                var retVal = new Vector2( Mathf.Sin( m_yaw + m_steering * kSteeringLimit ), Mathf.Cos( m_yaw + m_steering * kSteeringLimit ) );
                if ( float.IsNaN( retVal.x ) || float.IsNaN( retVal.y ) ) throw new ArithmeticException( "Forward Vector is NaN" );
                return retVal;
            }
        }
        /// <summary>
        /// Forward rotated a quarter turn clockwise: yaw 0 gives (1, 0).
        /// </summary>
        public Vector2 Right { get { return new Vector2( Mathf.Cos( m_yaw ), -Mathf.Sin( m_yaw ) ); } }
        public Vector2 RightSteered { get { return new Vector2( Mathf.Cos( m_yaw + m_steering * kSteeringLimit ), -Mathf.Sin( m_yaw + m_steering * kSteeringLimit ) ); } }

        public int CurrentLap { get { return m_lap; } }
        public float CurrentLapTime { get { return m_lapTime; } }
        public float LastLapTime { get { return m_lastLapTime; } }
        /// <summary>
        /// Assumes three sectors per lap. With 4 recorded crossings it returns (4 − 1 + 3) % 3 = 0;
        /// with none it returns 2.
        /// </summary>
        public int CurrentSectorInLap { get { return (m_sectorTimes.Count - 1 + 3) % 3; } }

        public int NumQualifyingRuns { get { return m_qualifyingRuns.Count; } }

        /// <summary>
        /// Subtracts each recorded run from the rules' required count for its compound, and throws
        /// on a run with any other tyre type. The test is on the summed remainder, so extra runs on
        /// one compound can cover a shortfall on another. Example: required soft 2, hard 1, wet 0
        /// with three soft runs gives −1 + 1 + 0 = 0, so it returns true.
        /// </summary>
        public bool HasFinishedQualifyingRuns
        {
            get
            {
                int softRuns = m_race.Rules.QualifyingLapsSoft;
                int hardRuns = m_race.Rules.QualifyingLapsHard;
                int wetRuns = m_race.Rules.QualifyingLapsWet;

                for ( int i = 0; i < m_qualifyingRuns.Count; i++ )
                {
                    var run = m_qualifyingRuns[i];
                    switch ( run.Tyres )
                    {
                        case ETyreType.Soft:
                            softRuns--;
                            break;

                        case ETyreType.Hard:
                            hardRuns--;
                            break;

                        case ETyreType.Wet:
                            wetRuns--;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                return (softRuns + hardRuns + wetRuns) <= 0;
            }
        }

        protected List<QualifyingRun> m_qualifyingRuns = new List<QualifyingRun>( 5 );
        /// <summary>
        /// Lap times of every recorded run on the given compound, in recording order.
        /// </summary>
        public float[] GetQualifyingTimes( ETyreType tyreType )
        {
            return m_qualifyingRuns.Where( r => r.Tyres == tyreType ).Select( r => r.Time ).ToArray();
        }

        /// <summary>
        /// Returns a default run for indices past the end; a negative index is passed through to
        /// the list.
        /// </summary>
        public QualifyingRun GetQualifyingRun( int i )
        {
            if ( i >= m_qualifyingRuns.Count ) return default( QualifyingRun );
            else return m_qualifyingRuns[i];
        }

        /// <summary>
        /// World to car frame: x is the distance to the right and y the distance forward. With yaw
        /// 0, a point 3 m along +x from the car returns (3, 0).
        /// </summary>
        public Vector2 WorldPosToLocal( Vector2 worldPos )
        {
            var localPos = worldPos - m_position;
            return new Vector2( Vector2.Dot( localPos, Right ), Vector2.Dot( localPos, Forward ) );
        }

        public int PrevPrevSpan { get { return m_passedPassedTrackSpan; } }
        public int PrevSpan { get { return m_passedLine.TrackSpan; } }
        /// <summary>
        /// A garaged car reports its pit box's first span. Otherwise this is the racing line's
        /// first span, or 0 before the line exists.
        /// </summary>
        public int NextSpan
        {
            get
            {
                if ( m_inGarage && MyPitStopPoint != null )
                {
                    return MyPitStopPoint.FirstSpan;
                }
                else if ( m_racingLine == null )
                {
                    return 0;
                }
                else
                {
                    return m_racingLine[0].TrackSpan;
                }
            }
        }
        /// <summary>
        /// Second span of the window, or 0 before the line exists.
        /// </summary>
        public int NextNextSpan
        {
            get
            {
                if ( m_racingLine == null )
                {
                    return 0;
                }
                else
                {
                    return m_racingLine[1].TrackSpan;
                }
            }
        }

        /// <summary>
        /// While StartingGrip is below 0.25, the result depends only on BadStartFactor (true for a
        /// draw under 0.25). After that, the car counts as off track or skidding when any wheel is
        /// on gravel or shed more than 2500 of tyre force in the last physics step.
        /// </summary>
        public bool IsOffTrackOrSkidding()
        {
            //Add an onslaught of penalties if we're not really going fast enough at the start
            if ( StartingGrip < 0.25f )
            {
                return BadStartFactor < 0.25f;
            }

            for ( int i = 0; i < m_wheels.Length; i++ )
            {
                if ( m_wheels[i].m_surface == WheelSurface.Gravel || m_wheels[i].m_skid > 2500f )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates TrackDistance, LapDistance and TrackSpeed from the car's position between the
        /// passed span and the next one. The signed span distances d0 and d1 have opposite signs
        /// while the car is between the spans, so d0 / (d0 − d1) is the fraction of the way.
        /// Example: d0 = −3 and d1 = 7 give 0.3; with span distances 100 and 110 that adds 3 m.
        /// </summary>
        protected void UpdateTrackSpeedAndDistance()
        {
            if ( m_racingLine == null )
            {
                TrackDistance = 0.0f;
                LapDistance = 0.0f;
                TrackSpeed = 0.0f;
            }
            else if ( PrevSpan == NextSpan )
            {
                // When both spans are the same, only TrackDistance is rebuilt, from the distance
                // to the next span. LapDistance and TrackSpeed keep their previous values, and the
                // event is logged as a possible stuck car.
                TrackDistance = m_layout.GetSpan( m_passedLine.TrackSpan ).Distance + (m_lap - 1) * m_layout.TrackDistance;
                var d = m_layout.GetDistanceToSpan( NextSpan, m_position );
                TrackDistance += d;

                Console.WriteLine( "Car {0} might be stuck. prevSpan={1} nextSpan={2} Speed={3}", CarIndex, PrevSpan, NextSpan, Speed );

                if ( float.IsNaN( TrackDistance ) ) throw new Exception( string.Format( "TrackDistance is NaN, prevSpan={0} nextSpan={1}, d={2}", PrevSpan, NextSpan, d ) );
            }
            else
            {
                // Base distance is the passed span's lap distance plus (m_lap − 1) whole laps. The
                // subtraction is needed because the counter becomes 1 at the first start-line
                // crossing.
                TrackDistance = m_layout.GetSpan( m_passedLine.TrackSpan ).Distance + (m_lap - 1) * m_layout.TrackDistance;
                LapDistance = m_layout.GetSpan( m_passedLine.TrackSpan ).Distance;

                var d0 = m_layout.GetDistanceToSpan( PrevSpan, m_position );
                var d1 = m_layout.GetDistanceToSpan( NextSpan, m_position );

                float ds = m_layout.GetSpan( PrevSpan ).Distance;
                float de = m_layout.GetSpan( NextSpan ).Distance;

                // At span 0 and at the pit-lane start-line span, the full track length is used as
                // the end distance, so the interpolation runs up to the end of the lap.
                if ( m_racingLine[0].TrackSpan == 0 || m_racingLine[0].TrackSpan == m_layout.GetPitLaneStartLineSpan() )
                {
                    de = m_layout.TrackDistance;
                }

                TrackDistance += d0 / (d0 - d1) * (de - ds);
                LapDistance += d0 / (d0 - d1) * (de - ds);

                if ( float.IsNaN( TrackDistance ) ) throw new Exception( string.Format( "TrackDistance is Nan - d0={0} d1={1} de={2} ds={3} PrevSpan={4} NextSpan={5}", d0, d1, de, ds, PrevSpan, NextSpan ) );
                if ( float.IsNaN( LapDistance ) ) throw new Exception( string.Format( "LapDistance is Nan - d0={0} d1={1} de={2} ds={3} PrevSpan={4} NextSpan={5}", d0, d1, de, ds, PrevSpan, NextSpan ) );

                // Uses the direction between the two spans' centre points (line position 0.5), so
                // TrackSpeed ignores sideways motion across the track.
                var prevToNextSpanDir = (m_layout.GetSpanPosition2d( m_racingLine[0].TrackSpan, 0.5f ) - m_layout.GetSpanPosition2d( m_passedLine.TrackSpan, 0.5f )).Normalized();
                TrackSpeed = Vector2.Dot( prevToNextSpanDir, m_velocity );
                if ( float.IsNaN( TrackSpeed ) ) throw new Exception( "TrackSpeed is NaN" );
            }
        }

        /// <summary>
        /// Qualifying version of UpdateTransforms. There is no extrapolation (t is 0) and no
        /// surface detection, so the wheel surfaces stay as SetQualifyingWetness set them. The
        /// height is the mean of the four wheels' interpolated span-centre heights.
        /// </summary>
        public void UpdateTransformsQualifying( float dt )
        {
            float t = 0f;
            // Still subtracts dt so that m_physTime stays balanced against UpdatePhysicsA.
            m_physTime -= dt;
            var pos = m_position + t * m_velocity;
            float yaw = m_yaw + t * m_yawVelocity;

            float heightSum = 0f;
            for ( int i = 0; i < 4; ++i )
            {
                var wheelPosWorld = GetWorldWheelPos( i, pos, yaw );
                int s0; int s1;
                float f = GetSpanDataForPointOnCar( wheelPosWorld, out s0, out s1 );
                // Height of the track centre between the two spans around the wheel, interpolated
                // by the fraction from GetSpanDataForPointOnCar.
                float height = Mathf.Lerp( m_layout.GetSpanPosition( s0, 0.5f ).y, m_layout.GetSpanPosition( s1, 0.5f ).y, f );
                heightSum += height;
            }
            heightSum *= 0.25f;

            TransformPosition = new Vector3( pos.x, heightSum, pos.y );
        }

        /// <summary>
        /// Sets every wheel to the track surface that matches the weather: dry unless the wetness
        /// is Damp or Wet.
        /// </summary>
        public void SetQualifyingWetness( AITrackWetness wetness )
        {
            WheelSurface surface = WheelSurface.TrackDry;
            if ( wetness == AITrackWetness.Damp )
            {
                surface = WheelSurface.TrackDamp;
            }
            else if ( wetness == AITrackWetness.Wet )
            {
                surface = WheelSurface.TrackWet;
            }

            for ( int i = 0; i < m_wheels.Length; i++ )
            {
                m_wheels[i].m_surface = surface;
            }
        }

        /// <summary>
        /// Places the car for output and classifies what each wheel is on. The pose is extrapolated
        /// from the last physics state by t = dt − m_physTime, where m_physTime holds the time
        /// UpdatePhysicsA added since the last call. With one physics step of the same dt per call,
        /// t is 0 and the pose matches the physics. Each wheel's height is the interpolated
        /// span-centre height, plus 0.2 m on a kerb, and TransformPosition uses the mean of the
        /// four.
        /// </summary>
        public void UpdateTransforms( float dt )
        {
            float t = dt - m_physTime;
            m_physTime -= dt;
            var pos = m_position + t * m_velocity;
            float yaw = m_yaw + t * m_yawVelocity;

            // The kerb and gravel planes come from the next span in the window and are used for
            // all four wheels.
            var span = m_layout.GetSpan( m_racingLine[0].TrackSpan );
            Plane2d leftKerbLeft, leftKerbRight, leftGravelTrans, leftGravelLong;
            span.GetKerbLeft( out leftKerbLeft, out leftKerbRight, out leftGravelTrans, out leftGravelLong, m_layout );

            Plane2d rightKerbLeft, rightKerbRight, rightGravelTrans, rightGravelLong;
            span.GetKerbRight( out rightKerbLeft, out rightKerbRight, out rightGravelTrans, out rightGravelLong, m_layout );

            float heightSum = 0f;
            for ( int i = 0; i < 4; ++i )
            {
                var wheelPosWorld = GetWorldWheelPos( i, pos, yaw );
                m_wheels[i].m_posWorld = MathHelpers.Vector2dTo3d( wheelPosWorld );

                WheelSurface surface = WheelSurface.Grass;
                bool onKerb = false;

                // Surface test against the boundary planes. A wheel on the positive side of the
                // left kerb's first plane is then tested against the right-side planes; otherwise
                // the remaining left-side planes are tested in turn. The kerb planes give TrackDry
                // with onKerb, the gravel transition planes TrackDry, and the long gravel planes
                // Gravel. A wheel matching none of them stays Grass.
                if ( leftKerbLeft.PointDistance( wheelPosWorld ) > 0 )
                {
                    if ( rightKerbLeft.PointDistance( wheelPosWorld ) > 0 )
                    {
                        surface = WheelSurface.TrackDry;
                        onKerb = true;
                    }
                    else if ( rightKerbRight.PointDistance( wheelPosWorld ) > 0 )
                    {
                        surface = WheelSurface.TrackDry;
                    }
                    else if ( rightGravelTrans.PointDistance( wheelPosWorld ) > 0 )
                    {
                        surface = WheelSurface.TrackDry;

                    }
                    else if ( rightGravelLong.PointDistance( wheelPosWorld ) > 0 )
                    {
                        surface = WheelSurface.Gravel;
                    }
                }
                else if ( leftKerbRight.PointDistance( wheelPosWorld ) > 0 )
                {
                    surface = WheelSurface.TrackDry;
                    onKerb = true;
                }
                else if ( leftGravelTrans.PointDistance( wheelPosWorld ) > 0 )
                {
                    surface = WheelSurface.TrackDry;
                }
                else if ( leftGravelLong.PointDistance( wheelPosWorld ) > 0 )
                {
                    surface = WheelSurface.Gravel;
                }

                // Only Grass is converted on wet or damp days. Wheels already classified TrackDry
                // keep that surface in any weather, and Grass stays Grass in the dry.
                if ( surface == WheelSurface.Grass )
                {
                    if ( m_race.Weather.Wetness == AITrackWetness.Wet )
                    {
                        surface = WheelSurface.TrackWet;
                    }
                    else if ( m_race.Weather.Wetness == AITrackWetness.Damp )
                    {
                        surface = WheelSurface.TrackDamp;
                    }
                }

                int s0; int s1;
                float f = GetSpanDataForPointOnCar( wheelPosWorld, out s0, out s1 );

                float height = Mathf.Lerp( m_layout.GetSpanPosition( s0, 0.5f ).y, m_layout.GetSpanPosition( s1, 0.5f ).y, f );

                m_wheels[i].m_surface = surface;
                m_wheels[i].m_onKerb = onKerb;

                // Kerb wheels sit 0.2 m higher, which also raises the averaged car height.
                if ( onKerb )
                {
                    height += 0.2f;
                }

                m_wheels[i].m_posWorld += new Vector3( 0f, height, 0f );

                heightSum += height;
            }
            heightSum *= 0.25f;

            TransformPosition = new Vector3( pos.x, heightSum, pos.y );
        }

        /// <summary>
        /// First half of a physics step. It computes tyre forces from the current inputs and
        /// integrates them into momentum and velocity, leaving position and yaw to UpdatePhysicsB.
        /// </summary>
        public void UpdatePhysicsA( float dt )
        {
            m_physTime += dt;

            // The square root is skipped at rest, so speed stays exactly 0.
            float speedSqr = m_velocity.LengthSquared();
            float speed = 0f;
            if ( speedSqr > 0f ) speed = Mathf.Sqrt( speedSqr );

            // Normal load from the speed-dependent lift plus weight; each tyre's grip is this load
            // times the tyre's friction.
            float downForce = CalculateDownforce( speedSqr, 1f );

            m_acceleration = Vector2.zero;
            m_yawAcceleration = 0f;

            // Hard stop: momentum is zeroed and no forces are applied (acceleration was cleared
            // above), so the car stays parked.
            if ( m_hardStop )
            {
                m_momentum = Vector2.zero;
                m_yawMomentum = 0f;
            }
            else
            {
                // The inputs are fractions 0..1 of the maximum acceleration and deceleration for
                // the current speed band, turned into forces with the mass. Accelerator 0.5 at
                // 13.9 m/s² gives 0.5 × 13.9 × 700 ≈ 4860 N.
                float driveForceTotal = m_accelerator * GetMaxAcceleration( speed ) * m_mass;
                float brakeForceTotal = m_brake * GetMaxDeceleration( speed ) * m_mass;

                if ( float.IsNaN( driveForceTotal ) ) throw new Exception( string.Format( "driveForceTotal is NaN, m_accelerator = {0}, speed = {1}, m_mass = {2}", m_accelerator, speed, m_mass ) );
                if ( float.IsNaN( brakeForceTotal ) ) throw new Exception( string.Format( "brakeForceTotal is NaN, m_brake = {0}, speed = {1}, m_mass = {2}", m_accelerator, speed, m_mass ) );

                //Shunt us back to the racing line if our speed is low
                if ( TrackSpeed < 1.0f )
                {
                    // At track speeds under 1 m/s the brake force is scaled by that speed, so it
                    // is zero at standstill or when rolling backwards.
                    brakeForceTotal *= Math.Max( 0f, TrackSpeed );
                }

                // The tyre load is raised by 25% in this step. GetMaxSpeedForCorner uses the
                // unscaled load, so actual grip exceeds what the planned corner speeds assume.
                downForce *= 1.25f;

                // naive approach: each front tyre receives the same steering force; each rear tyre handles half the driving/braking force
                // realistic approach: the driving/braking force is trickier because NORSARIA cars are rear wheel drive and adjust engine RPM to prevent lockup
                //
                //             steering
                //                x
                //               /
                //              /\  brake
                // front  L /|     |\ R front
                //            \   /
                //          [=======]
                //            /   \
                // rear   L /      \ R rear
                //         / |       |
                //            drive
                //
                m_wheels[0].m_skid = ApplyTyreForces( MathHelpers.Vector3dTo2d( m_wheels[0].m_bindPos ), GetTyreFriction( 0 ) * downForce, 0.0f - brakeForceTotal * 0.25f, true );
                // Front tyres (wheel 0 above, wheel 1 here) are steered and each takes a quarter
                // of the brake force and no drive.
                m_wheels[1].m_skid = ApplyTyreForces( MathHelpers.Vector3dTo2d( m_wheels[1].m_bindPos ), GetTyreFriction( 1 ) * downForce, 0.0f - brakeForceTotal * 0.25f, true );
                // Rear tyres are unsteered and each takes half of the drive force and a quarter of
                // the brake force.
                m_wheels[2].m_skid = ApplyTyreForces( MathHelpers.Vector3dTo2d( m_wheels[2].m_bindPos ), GetTyreFriction( 2 ) * downForce, driveForceTotal * 0.5f - brakeForceTotal * 0.25f, false );
                m_wheels[3].m_skid = ApplyTyreForces( MathHelpers.Vector3dTo2d( m_wheels[3].m_bindPos), GetTyreFriction( 3 ) * downForce, driveForceTotal * 0.5f - brakeForceTotal * 0.25f, false );
            }

            // Explicit Euler step: force × dt goes into momentum, and the velocities are rebuilt
            // from momentum through the cached inverses.
            m_momentum += dt * m_acceleration;
            m_yawMomentum += dt * m_yawAcceleration;
            m_velocity = m_momentum * m_invMass;
            m_yawVelocity = m_yawMomentum * m_invInertia;

            if ( float.IsNaN( m_velocity.x ) || float.IsNaN( m_velocity.y ) ) throw new ArithmeticException( "Velocity vector component has been set to NaN" );
        }

        /// <summary>
        /// Second half of the step. It moves position and yaw by the velocities from
        /// UpdatePhysicsA, wraps yaw, and refreshes track distance and speed for the next tick's
        /// AI.
        /// </summary>
        public void UpdatePhysicsB( float dt )
        {
            m_position += dt * m_velocity;
            m_yaw += dt * m_yawVelocity;
            // Wraps yaw through degrees: 200° becomes (380 % 360) − 180 = −160°.
            m_yaw = (m_yaw * Mathf.Rad2Deg + 180f) % 360f - 180f;
            m_yaw *= Mathf.Deg2Rad;

            UpdateTrackSpeedAndDistance();
        }

        /// <summary>
        /// Builds the Blocked mask of every span in the window and the car's traffic flags. For
        /// each span it looks at the cars registered on it plus any cars already being followed,
        /// and ignores cars well behind. For each nearer car it decides whether the car blocks only
        /// its own width or the whole track (when this car must queue behind it, in the pit lane,
        /// or under the safety car), then marks the covered lateral sections with that car's index.
        /// Spans next to this car's own pit box are flagged as garage instead. AvoidObstacles reads
        /// the result in the same tick.
        /// </summary>
        public void UpdateObstacles()
        {
            // Flags and traffic figures start from neutral values each tick; narrowestSpan starts
            // at 1000 so the first span replaces it.
            CanOvertake = false;
            AlongsideCar = false;
            narrowestSpan = 1000f;
            trafficSpeed = 0f;

            // No other car is being followed at the start of the scan.
            for (int i = 0; i < openCarRacingLineIndex.Length; i++)
            {
                openCarRacingLineIndex[i] = -1;
            }

            uint followedCars = 0u;
            m_carToOvertake = null;
            uint nearbyCars = 0u;

            for (int spanIndex = 0; spanIndex < m_racingLine.Length; spanIndex++)
            {
                RacingSpan racingSpan = m_racingLine[spanIndex];
                Span span = m_layout.GetSpan(racingSpan.TrackSpan);

                if (span.Width < narrowestSpan)
                {
                    narrowestSpan = span.Width;
                }

                // Blocked is rebuilt from scratch. racingSpan is a copy, written back at the end
                // of the iteration.
                racingSpan.Blocked.Clear();

                // Spans within one span of this car's pit box are flagged as garage so
                // AvoidObstacles steers into the box; other cars on those spans are not recorded.
                if (MyPitStopPoint.IsSpanWithinRangeOf(racingSpan.TrackSpan, 1))
                {
                    racingSpan.Blocked.IsPitGarage = true;
                }
                else
                {
                    int carIndex = 0;
                    // Walks the bitmask one bit per car, so carIndex equals the bit position.
                    // followedCars adds cars picked up on earlier spans, so they keep blocking
                    // even on spans whose car mask does not list them.
                    for (uint cars = span.Cars | followedCars; cars != 0u; cars >>= 1, carIndex++)
                    {
                        if (carIndex == m_carIndex || (cars & 1u) == 0u)
                            continue;

                        ServerCar otherCar = m_race.Cars.GetCar(carIndex);

                        // Cars in the first two spans count toward Congestion; the bitmask counts
                        // each car once.
                        if (spanIndex < k_congestionSpansAhead)
                        {
                            nearbyCars |= 1u << carIndex;
                        }

                        // trafficSpeed keeps the fastest track speed among the non-retired cars
                        // seen.
                        if (otherCar.TrackSpeed > trafficSpeed && !otherCar.Retired)
                        {
                            trafficSpeed = otherCar.TrackSpeed;
                        }

                        float distToOtherCar = GetLapDistToOtherCar(otherCar);
                        float closingSpeed = TrackSpeed - otherCar.TrackSpeed;
                        float maxTimeToCar = 2f;
                        bool approachingCar = false;
                        float minLine = float.MaxValue;
                        float maxLine = float.MinValue;
                        bool blockWholeTrack = false;
                        float closeDistanceScale = 0.9f;

                        // In the pit lane, cars react to traffic up to twice as far ahead in time,
                        // and a wider gap (1.5 car lengths, 7.29 m) counts as close.
                        if (InPitLane)
                        {
                            maxTimeToCar = 4f;
                            closeDistanceScale = 1.5f;
                        }

                        // Cars more than 1.215 m (a quarter car length) behind in lap distance are
                        // ignored.
                        if (distToOtherCar < -1.215f)
                            continue;

                        // Within 6.318 m (1.3 car lengths) either way, the cars count as side by
                        // side.
                        if (Mathf.Abs(distToOtherCar) < 6.318f)
                        {
                            AlongsideCar = true;
                        }

                        // Retired cars parked in the pit lane do not block.
                        if (otherCar.Retired && otherCar.InPitLane)
                            continue;

                        // The car being slowed for keeps blocking up to 19.44 m (4 car lengths)
                        // ahead, whatever the closing speed. In the pit lane, while this car is
                        // not stopped, it also refreshes the other car's 0.1 s pit wait.
                        if (otherCar == m_slowDownForCar)
                        {
                            if (InPitLane && m_doingPitStop == 0f)
                            {
                                otherCar.m_pitWait = 0.1f;
                            }

                            if (distToOtherCar > 19.44f)
                                continue;
                        }
                        else if (Mathf.Abs(distToOtherCar) < closeDistanceScale * kCarLength)
                        {
                            // Cars closer than 0.9 car lengths (4.374 m) block regardless of
                            // speed.
                            if (InPitLane && m_doingPitStop == 0f)
                            {
                                otherCar.m_pitWait = 0.1f;
                            }
                        }
                        else
                        {
                            // Farther cars matter only while this car is closing on them and would
                            // reach them within maxTimeToCar. Example: 20 m ahead closing at 10
                            // m/s gives (20 − 4.86) / 10 ≈ 1.5 s and counts; 30 m ahead gives
                            // about 2.5 s and is skipped outside the pit lane.
                            if (closingSpeed <= 0f)
                                continue;

                            float timeToCar = (distToOtherCar - kCarLength) / closingSpeed;
                            if (timeToCar > maxTimeToCar)
                                continue;

                            if (!otherCar.Retired)
                            {
                                approachingCar = true;
                            }

                            // Speed margin this car needs to overtake, scaled by boost and doubled
                            // once for the Conserve style and once more when not on a straight.
                            float overtakeSpeedDelta = GetDriverOvertakingSpeedDelta();
                            overtakeSpeedDelta *= GetBoostOvertakeScale();

                            if (m_currentDrivingStyle == EDrivingStyle.Conserve)
                            {
                                overtakeSpeedDelta *= 2f;
                            }

                            if (!OnStraight)
                            {
                                overtakeSpeedDelta *= 2f;
                            }

                            // Overtaking is allowed when the car is stuck in slow congestion, when
                            // it is closing faster than the margin, or when it is below its own
                            // target speed by more than the margin.
                            bool congestedAndSlow = Congestion > k_highCongestionThreshold && Speed < m_race.Rules.AllowInefficientRoutesBelowThisSpeed;
                            bool fasterThanOtherCar = closingSpeed > overtakeSpeedDelta;
                            bool belowMaxSpeed = MaxSpeed - TrackSpeed > overtakeSpeedDelta;
                            CanOvertake = congestedAndSlow || fasterThanOtherCar || belowMaxSpeed;

                            // In the pit lane, a car ahead that is not stopped blocks the whole
                            // lane. If this car is not stopped either, it refreshes the other
                            // car's pit wait.
                            if (InPitLane)
                            {
                                blockWholeTrack = otherCar.m_doingPitStop == 0f;
                                if (m_doingPitStop == 0f)
                                {
                                    otherCar.m_pitWait = 0.1f;
                                }
                            }
                            else if (DrivingStyle != EDrivingStyle.Attack && !CanOvertake && !otherCar.Retired)
                            {
                                // Outside the pit lane, a car that cannot overtake (and is not
                                // attacking) queues: the other car becomes m_carToOvertake and the
                                // whole width is blocked, so AvoidObstacles picks a car to slow
                                // down for.
                                m_carToOvertake = otherCar;
                                blockWholeTrack = true;
                            }
                        }

                        // Under the safety car, any running car on track blocks the full width, so
                        // no one passes.
                        if (m_race.IsSafetyCarActive && !otherCar.InPitLane && !otherCar.Retired)
                        {
                            blockWholeTrack = true;
                        }

                        uint otherCarBit = 1u << otherCar.CarIndex;
                        Vector2 spanLeft = span.Left2d;
                        // Span width and unit vector from the left edge to the right, used to turn
                        // world positions into a 0..1 lateral coordinate.
                        float invSpanWidth = 1f / (span.Right2d - span.Left2d).Length();
                        Vector2 acrossSpan = (span.Right2d - span.Left2d) * invSpanWidth;
                        int sectionCount = racingSpan.Blocked.Count;

                        // A car followed from an earlier span is placed by its own planned line,
                        // widened by one section on each side, at the next index of its window.
                        // The index advances once per span.
                        if (openCarRacingLineIndex[carIndex] >= 0)
                        {
                            int lineIndex = openCarRacingLineIndex[carIndex];
                            float otherLine = otherCar.GetRacingLineSpan(lineIndex).Line;
                            minLine = Mathf.Min(minLine, otherLine - 1f / sectionCount);
                            maxLine = Mathf.Max(maxLine, otherLine + 1f / sectionCount);
                            openCarRacingLineIndex[carIndex]++;
                        }
                        else
                        {
                            // Once an approaching car's next span is this span, it is added to
                            // followedCars, so the following spans use its racing line from index
                            // 0 instead of its current corners.
                            if (approachingCar && racingSpan.TrackSpan == otherCar.GetRacingLineSpan(0).TrackSpan)
                            {
                                followedCars |= otherCarBit;
                                openCarRacingLineIndex[carIndex] = 0;
                            }

                            // Otherwise the car's footprint is the range of its four corners
                            // projected across the span; multiplying by the inverse width turns
                            // metres into 0..1.
                            for (int corner = 0; corner < 4; corner++)
                            {
                                Vector2 cornerPos = otherCar.GetWorldCorner(corner);
                                float acrossDist = Vector2.Dot(cornerPos - spanLeft, acrossSpan);
                                minLine = Mathf.Min(minLine, acrossDist);
                                maxLine = Mathf.Max(maxLine, acrossDist);
                            }

                            minLine *= invSpanWidth;
                            maxLine *= invSpanWidth;
                        }

                        // Full-width blocking applies only to running cars more than 0.25 m ahead.
                        if (blockWholeTrack && distToOtherCar > 0.25f && !otherCar.Retired)
                        {
                            minLine = 0f;
                            maxLine = 1f;
                        }

                        // When side by side outside the pit lane, the blocked range extends from
                        // the other car to its edge of the track, so this car does not try to
                        // squeeze past on that side.
                        if (!InPitLane && AlongsideCar)
                        {
                            float side = Vector2.Dot(otherCar.Position - Position, Right);
                            if (side < 0f)
                            {
                                minLine = 0f;
                            }
                            else
                            {
                                maxLine = 1f;
                            }
                        }

                        // Clamped because corners and the ±1/12 margins can fall outside the
                        // track.
                        minLine = Mathf.Clamp(minLine, 0f, 1f);
                        maxLine = Mathf.Clamp(maxLine, 0f, 1f);

                        // Maps the 0..1 range onto section indices. Example: minLine 0.3 and
                        // maxLine 0.5 give floor(3.597) = 3 and ceil(5.995) = 6, so sections 3 to
                        // 6 are marked.
                        int firstSection = Mathf.FloorToInt(minLine * (sectionCount - 0.01f));
                        int lastSection = Mathf.CeilToInt(maxLine * (sectionCount - 0.01f));
                        for (int section = firstSection; section <= lastSection; section++)
                        {
                            racingSpan.Blocked[section] = carIndex;
                        }
                    }
                }

                m_racingLine[spanIndex] = racingSpan;
            }

            // Counts set bits by clearing the lowest one each pass: 0b1011 takes three passes, so
            // Congestion is 3.
            int congestion = 0;
            for (; nearbyCars != 0u; nearbyCars &= nearbyCars - 1u)
            {
                congestion++;
            }

            Congestion = congestion;
        }

        /// <summary>
        /// Target speed for following otherCar: its track speed, or a 5 m/s crawl when the forward
        /// gap between centres is within one car length of 6.318 m, that is, between about 1.46 m
        /// and 11.18 m. Both ref arguments are returned unchanged, so callers keep their default
        /// values.
        /// </summary>
        protected float GetMaxSpeedToOtherCar(ServerCar otherCar, ref float timeToOtherCar, ref float maxBrake)
        {
            if (otherCar == null)
            {
                throw new ArgumentNullException("Null otherCar passed into GetMaxSpeedToOtherCar");
            }

            float gap = Vector2.Dot(otherCar.Position - Position, Forward) - 6.318f;
            float maxSpeed = otherCar.TrackSpeed;

            if (Math.Abs(gap) < kCarLength)
            {
                maxSpeed = 5f;
            }

            return maxSpeed;
        }

        /// <summary>
        /// Grip ramp at the race start. It rises linearly from 0 to 1 over RaceRank × 0.5 + 2 ×
        /// BadStartFactor seconds of race time, so cars further back reach full grip later.
        /// Example: rank 4 with BadStartFactor 0.5 reaches full grip after 3 s and has 0.5 at 1.5
        /// s. GetTyreFriction multiplies surface friction by it.
        /// </summary>
        private float StartingGrip
        {
            get
            {
                float fullGripTime = RaceRank * 0.5f + 2f * BadStartFactor;
                return Mathf.InverseLerp(0f, fullGripTime, m_race.ElapsedRealTime);
            }
        }

        public Vector2 GetWorldCorner( int index )
        {
            return GetWorldCorner( index, m_position, m_yaw );
        }

        /// <summary>
        /// Corner = centre ± 0.97 m along Right ± 2.43 m along Forward, with the signs from
        /// cornerSigns. pos and yaw may be an extrapolated pose rather than the current one.
        /// </summary>
        protected Vector2 GetWorldCorner( int index, Vector2 pos, float yaw )
        {
            float cosYaw = Mathf.Cos( yaw );
            float sinYaw = Mathf.Sin( yaw );
            var forward = new Vector2( sinYaw, cosYaw );
            var right = new Vector2( cosYaw, -sinYaw );
            return pos + (kCarHalfWidth * cornerSigns[index].x * right + kCarHalfLength * cornerSigns[index].y * forward);
        }

        /// <summary>
        /// Same rotation as for the corners, but offset by the wheel's bind position (x right, z
        /// forward).
        /// </summary>
        protected Vector2 GetWorldWheelPos( int index, Vector2 pos, float yaw )
        {
            float cosYaw = Mathf.Cos( yaw );
            float sinYaw = Mathf.Sin( yaw );
            var forward = new Vector2( sinYaw, cosYaw );
            var right = new Vector2( cosYaw, -sinYaw );
            return pos + (m_wheels[index].m_bindPos.x * right + m_wheels[index].m_bindPos.z * forward);
        }

        /// <summary>
        /// Inverse of WorldPosToLocal: x along Right, y along Forward, plus the car position.
        /// </summary>
        public Vector2 LocalPosToWorld( Vector2 localPos )
        {
            return m_position + localPos.x * Right + localPos.y * Forward;
        }

        /// <summary>
        /// Rotation only, without translation, for directions such as normals and velocities.
        /// </summary>
        public Vector2 WorldVectorToLocal( Vector2 worldVec )
        {
            return new Vector2( Vector2.Dot( worldVec, Right ), Vector2.Dot( worldVec, Forward ) );
        }

        public Vector2 LocalVectorToWorld( Vector2 localVec )
        {
            return localVec.x * Right + localVec.y * Forward;
        }

        /// <summary>
        /// Velocity of a point on the body including rotation: v + ω × r in 2D, built with
        /// MathHelpers.Perp2d.
        /// </summary>
        public Vector2 GetWorldVelocityAtWorldPos( Vector2 worldPos )
        {
            return m_velocity + m_yawVelocity * MathHelpers.Perp2d( worldPos - m_position );
        }

        /// <summary>
        /// Adds a force for this step and its torque about the centre; UpdatePhysicsA converts both
        /// into momentum. NaN forces throw so they cannot corrupt the car state.
        /// </summary>
        public void ApplyWorldForceAtWorldPos( Vector2 worldForce, Vector2 worldPos )
        {
            if ( float.IsNaN( worldForce.x ) || float.IsNaN( worldForce.y ) ) throw new ArithmeticException( "Attempting to add NaN worldForce vec2 to m_acceleration" );
            m_acceleration += worldForce;
            m_yawAcceleration += Vector2.Dot( worldForce, MathHelpers.Perp2d( worldPos - m_position ) );
        }

        /// <summary>
        /// Instant change of linear and angular momentum. Callers must rebuild the velocities
        /// afterwards, as HandleCollision and RecalculateCollisionVelocity do.
        /// </summary>
        public void ApplyWorldImpulseAtWorldPos( Vector2 impulse, Vector2 worldPos )
        {
            m_momentum += impulse;
            m_yawMomentum += Vector2.Dot( impulse, MathHelpers.Perp2d( worldPos - m_position ) );
        }

        /// <summary>
        /// Effective inverse mass along the normal at a contact point: 1/m + (r × n)² / I. r2 is
        /// −(r × n), and Dot(normal, v) works out to r2², so the sign cancels.
        /// </summary>
        protected float ComputeImpulseDenominator( Vector2 normal, Vector2 worldPos )
        {
            var localPos = worldPos - m_position;
            float r2 = localPos.y * normal.x - localPos.x * normal.y;
            var v = new Vector2( r2 * localPos.y, -localPos.x * r2 );
            return m_invMass + m_invInertia * Vector2.Dot( normal, v );
        }

        /// <summary>
        /// Resolves one penetration against a static wall; depth &lt; 0 means the point is inside.
        /// If the point is still moving inward, an impulse of −vn / denom along the normal stops
        /// the inward motion with no bounce. The position is then pushed out by the depth.
        /// </summary>
        protected void HandleCollision( float depth, Vector2 normal, Vector2 worldPos )
        {
            if ( depth < 0 )
            {
                float vn = Vector2.Dot( GetWorldVelocityAtWorldPos( worldPos ), normal );
                if ( vn < 0 )
                {
                    float denom = ComputeImpulseDenominator( normal, worldPos );
                    ApplyWorldImpulseAtWorldPos( -vn / denom * normal, worldPos );
                    m_velocity = m_momentum * m_invMass;
                    m_yawVelocity = m_yawMomentum * m_invInertia;
                }
                m_position -= depth * normal;
            }
        }

        public bool IsAtFullThrottle
        {
            get
            {
                return m_accelerator == 1.0f;
            }
        }

        /// <summary>
        /// Box-box test using separating planes. First this car's corners are tested against the
        /// other car's four side planes, then the other car's corners against this car's planes,
        /// and for each plane the deepest corner is found. A plane with no corner behind it shows
        /// that the boxes are apart, and the method returns early. Otherwise the plane with the
        /// shallowest penetration supplies the contact normal and point passed to
        /// HandleCarCollision.
        /// </summary>
        public void CollideWithCar( ServerCar otherCar )
        {
            // No contact with a garaged car, or between two cars that are both in the pit lane.
            if ( m_inGarage || (otherCar.InPitLane && InPitLane) ) return;

            float maxSep = float.MinValue;
            var bestNormal = new Vector2();
            var bestPosition = new Vector2();

            //Find overlap on our planes
            for ( int i = 0; i < 4; i++ )
            {
                cornerWorld[i] = GetWorldCorner( i );
                cornerLocal[i] = otherCar.WorldPosToLocal( cornerWorld[i] );
            }

            foreach ( var plane in carBoxPlanes )
            {
                float minDist = 0f;
                int minIndex = -1;

                for ( int i = 0; i < 4; i++ )
                {
                    float dist = plane.PointDistance( cornerLocal[i] );
                    if ( dist < minDist )
                    {
                        minDist = dist;
                        minIndex = i;
                    }
                }

                if ( minDist > maxSep )
                {
                    // minDist stays 0 when no corner is behind this plane, which separates the
                    // cars.
                    if ( minDist >= 0 ) return;
                    maxSep = minDist;
                    bestPosition = cornerWorld[minIndex];
                    // The normal is converted from the other car's frame and points out of the
                    // other car.
                    bestNormal = otherCar.LocalVectorToWorld( plane.Normal );
                }
            }

            //Find overlap on other plane
            for ( int i = 0; i < 4; i++ )
            {
                cornerWorld[i] = otherCar.GetWorldCorner( i );
                cornerLocal[i] = WorldPosToLocal( cornerWorld[i] );
            }

            foreach ( var plane in carBoxPlanes )
            {
                float minDist = 0f;
                int minIndex = -1;

                for ( int i = 0; i < 4; i++ )
                {
                    float dist = plane.PointDistance( cornerLocal[i] );
                    if ( dist < minDist )
                    {
                        minDist = dist;
                        minIndex = i;
                    }
                }

                if ( minDist > maxSep )
                {
                    if ( minDist >= 0 ) return;
                    maxSep = minDist;
                    bestPosition = cornerWorld[minIndex];
                    // Negated so that in both passes the normal points from the other car toward
                    // this car.
                    bestNormal = LocalVectorToWorld( -plane.Normal );
                }
            }

            HandleCarCollision( otherCar, maxSep, bestNormal, bestPosition );
        }

        /// <summary>
        /// Resolves a car-to-car contact. When the contact points close along the normal (vn &lt;
        /// 0), both cars take the same damage, ImpactDamageScale / denom; it depends on mass,
        /// inertia and contact geometry, not on closing speed. They then receive equal and opposite
        /// impulses of −vn / denom. denom is twice the summed effective inverse masses, so each
        /// impulse is half the one that would just stop the approach. Finally each car is pushed
        /// apart by 5% of the depth.
        /// </summary>
        protected void HandleCarCollision( ServerCar otherCar, float depth, Vector2 normal, Vector2 worldPos )
        {
            if ( depth < 0 )
            {
                float vn = Vector2.Dot( GetWorldVelocityAtWorldPos( worldPos ) - otherCar.GetWorldVelocityAtWorldPos( worldPos ), normal );
                if ( vn < 0 )
                {
                    float denom = 2.0f * (ComputeImpulseDenominator( normal, worldPos ) + otherCar.ComputeImpulseDenominator( normal, worldPos ));
                    float impactDamage = m_race.Rules.DamageSetup.ImpactDamageScale / denom;

                    takeDamage( impactDamage, worldPos );
                    otherCar.takeDamage( impactDamage, worldPos );

                    ApplyWorldImpulseAtWorldPos( -vn / denom * normal, worldPos );
                    otherCar.ApplyWorldImpulseAtWorldPos( vn / denom * normal, worldPos );
                    RecalculateCollisionVelocity();
                    otherCar.RecalculateCollisionVelocity();
                }
                m_position -= 0.05f * depth * normal;
                otherCar.Position += 0.05f * depth * normal;
            }
        }

        /// <summary>
        /// Rebuilds both velocities from momentum after impulses.
        /// </summary>
        public void RecalculateCollisionVelocity()
        {
            m_velocity = m_momentum * m_invMass;
            m_yawVelocity = m_yawMomentum * m_invInertia;
        }

        /// <summary>
        /// Tests the four body corners against the left and right walls of the spans around each
        /// corner, resolving penetrations one corner and one wall at a time.
        /// </summary>
        public void CollideWithTrack()
        {
            if ( m_inGarage ) return;

            for ( int i = 0; i < 4; ++i )
            {
                var worldPos = GetWorldCorner( i );

                int s0; int s1;
                float f = GetSpanDataForPointOnCar( worldPos, out s0, out s1 );
                var span0 = m_layout.GetSpan( s0 );
                var span1 = m_layout.GetSpan( s1 );

                f = 0.5f;//clamp to the line we're closest to so our corners collide with the kerbs and not the gravel
                Plane2d leftWall = Plane2d.Lerp( span0.GetWallLeft( m_layout ), span1.GetWallLeft( m_layout ), f );
                Plane2d rightWall = Plane2d.Lerp( span0.GetWallRight( m_layout ), span1.GetWallRight( m_layout ), f );

                float d0 = leftWall.PointDistance( worldPos );
                float d1 = rightWall.PointDistance( worldPos );
                HandleCollision( d0, leftWall.Normal, worldPos );
                HandleCollision( d1, rightWall.Normal, worldPos );
            }
        }

        /// <summary>
        /// Tyre model for one wheel. The wanted force cancels the wheel's sideways velocity (mass ×
        /// lateral speed) and adds the drive or brake force along the wheel heading. If its size
        /// exceeds grip, it is scaled down to grip and the excess is returned as skid. Example: 2
        /// m/s sideways gives 1400 N, and with 3000 N of drive the total is about 3310 N; with grip
        /// 3000 the force is scaled by 0.906 and skid is 310.
        /// </summary>
        protected float ApplyTyreForces( Vector2 wheelPosLocal, float grip, float driveForce, bool steer )
        {
            var wheelPos = LocalPosToWorld( wheelPosLocal );
            var velocity = GetWorldVelocityAtWorldPos( wheelPos );
            var forward = steer ? ForwardSteered : Forward;
            var right = steer ? RightSteered : Right;
            var force = Vector2.Dot( velocity * -m_mass, right ) * right + driveForce * forward;

            if ( float.IsNaN( force.x ) || float.IsNaN( force.y ) ) throw new ArithmeticException( "Tyre forces = NaN" );

            float skid = 0f;
            float totalForceMag = force.Length();
            if ( totalForceMag > grip )
            {
                skid = totalForceMag - grip;
                force *= grip / totalForceMag;
            }

            ApplyWorldForceAtWorldPos( force, wheelPos );

            return skid;
        }

        /// <summary>
        /// Normal load on the tyres: lift 0.5 × 1.8 × downforce scale × factor × v², plus weight m
        /// × 9.8. At 50 m/s with scale 1 that is 2250 + 6860 = 9110 N.
        /// </summary>
        public float CalculateDownforce( float speedSqr, float factor )
        {
            var k = kCoefficientOfLift * m_downForceScale * factor;
            return 0.5f * k * speedSqr + m_mass * 9.8f;
        }

        /// <summary>
        /// Maximum acceleration in m/s² at a given speed. The speed in km/h, clamped to 0..399,
        /// picks a 100 km/h band of the cumulative table, and the band's 27.78 m/s speed gain is
        /// divided by the band time times drag. Example: 30 m/s is 108 km/h, so band 1 with 4.4 −
        /// 2.4 = 2 s using the defaults, giving 27.78 / 2 = 13.9 m/s² at drag 1.
        /// </summary>
        public float GetMaxAcceleration( float startSpeed )
        {
            if ( float.IsNaN( startSpeed ) ) throw new ArgumentException( "NaN passed into GetMaxAcceleration" );

            // The clamp to 399 keeps the upper index at 4, the table's last entry.
            float speedKph = Mathf.Clamp( startSpeed * 3.6f, 0.0f, 399.0f );
            int accelIndex0 = Mathf.FloorToInt( speedKph * 0.01f );
            int accelIndex1 = accelIndex0 + 1;
            float deltaTime = m_accelSpeedTime[accelIndex1] - m_accelSpeedTime[accelIndex0];
            float result = 100.0f / 3.6f / (deltaTime * m_dragScale);

            if ( float.IsNaN( result ) )
            {
                for ( int i = 0; i < m_accelSpeedTime.Length; i++ ) Console.WriteLine( "m_accelSpeedTime[{0}] = {1}", i, m_accelSpeedTime[i] );
                throw new Exception( string.Format( "max accel is NaN, m_accelSpeedTimeDelta = {0}, m_dragScale = {1}", deltaTime, m_dragScale ) );
            }

            return result;
        }

        /// <summary>
        /// Same banding over the braking table, but drag multiplies the result: deceleration =
        /// 27.78 × drag / band time. With the default 1 s bands and drag 1 that is 27.78 m/s².
        /// </summary>
        public float GetMaxDeceleration( float startSpeed )
        {
            if ( float.IsNaN( startSpeed ) ) throw new ArgumentException( "NaN passed into GetMaxDeceleration" );

            float speedKph = Mathf.Clamp( startSpeed * 3.6f, 0.0f, 399.0f );
            int decelIndex0 = Mathf.FloorToInt( speedKph * 0.01f );
            int decelIndex1 = decelIndex0 + 1;
            float deltaTime = m_decelSpeedTime[decelIndex1] - m_decelSpeedTime[decelIndex0];
            float result = 100.0f / 3.6f / (deltaTime / m_dragScale);

            if ( float.IsNaN( result ) )
            {
                for ( int i = 0; i < m_decelSpeedTime.Length; i++ ) Console.WriteLine( "m_decelSpeedTime[{0}] = {1}", i, m_decelSpeedTime[i] );
                throw new Exception( string.Format( "max decel is NaN, m_decelSpeedTimeDelta = {0}, m_dragScale = {1}", deltaTime, m_dragScale ) );
            }

            return result;
        }

        /// <summary>
        /// Highest corner speed the tyres can hold for a given radius. A radius of 0 or less, or
        /// above 200 m, counts as straight (400 km/h). Otherwise speeds are tried from 400 km/h
        /// downward in 25 km/h steps. The first speed at which the summed grip of four tyres (load
        /// × friction) exceeds m v² / r is scaled by the component and boost corner scales, and by
        /// the worn-tyre factor on fully worn tyres. If no step fits, 10 m/s is returned. Example:
        /// 100 km/h on a 50 m radius needs 700 × 27.78² / 50 ≈ 10800 N.
        /// </summary>
        public float GetMaxSpeedForCorner( float radius )
        {
            if ( radius <= 0f || radius > 200f ) return 400f / 3.6f;

            float speed = 10f;

            speed = 400 / 3.6f;
            for ( ; speed >= 25f / 3.6f; speed -= 25f / 3.6f )
            {
                float requiredLateralAcceleration = m_mass * speed * speed / radius;
                float downforce = CalculateDownforce( speed * speed, 1.0f );

                //See how much downforce available for each tyre
                float availableLateralAcceleration = 0;
                for ( int i = 0; i < 4; ++i )
                {
                    availableLateralAcceleration += downforce * GetTyreFriction( i );
                }

                if ( availableLateralAcceleration > requiredLateralAcceleration )
                {
                    speed = speed * GetCarComponentCornerSpeedScale( radius ) * GetBoostCornerScale();

                    if ( m_tyreCondition == 0 )
                    {
                        speed *= m_race.Rules.WornTyreFrictionScale.GetValueForTyreType( m_currentTyres );
                    }

                    return speed;
                }
            }

            return 10f;
        }

        /// <summary>
        /// Friction coefficient for one wheel. The pit lane gives 1 and a wrecked car (health 0 or
        /// less) gives 0.2. Otherwise it is the surface's value for the current tyres, with the
        /// driver and boost wet-weather scales on damp and wet surfaces, multiplied by component
        /// grip, driving style, boost grip, temperature and the start ramp.
        /// </summary>
        public float GetTyreFriction( int wheel )
        {
            GameRules rules = m_race.Rules;

            if ( InPitLane )
            {
                return 1f;
            }

            if ( m_health <= 0 )
            {
                return 0.2f;
            }

            float friction = 0;
            float componentScale = GetCarComponentGripScale();
            float boostScale = GetBoostGripScale();
            float drivingStyle = m_race.Rules.DrivingStyleGripScale.GetValueForDrivingStyle( m_currentDrivingStyle );
            float tempScale = m_race.Rules.TyreWearAndGripAtTemperature( m_race.Weather.CurrentTemperature );
            float wetnessScaleDriver = GetDriverWetnessFrictionScale();
            float wetnessScaleBoost = GetBoostWetnessFrictionScale();

            switch ( m_wheels[wheel].m_surface )
            {
                case WheelSurface.TrackDry:
                    friction = rules.TyreFrictionTrackDry.GetValueForTyreType( m_currentTyres );
                    break;
                case WheelSurface.TrackDamp:
                    friction = rules.TyreFrictionTrackDamp.GetValueForTyreType( m_currentTyres ) * wetnessScaleDriver * wetnessScaleBoost;
                    break;
                case WheelSurface.TrackWet:
                    friction = rules.TyreFrictionTrackWet.GetValueForTyreType( m_currentTyres ) * wetnessScaleDriver * wetnessScaleBoost;
                    break;
                case WheelSurface.Gravel:
                    friction = rules.TyreFrictionGravel.GetValueForTyreType( m_currentTyres );
                    break;
                case WheelSurface.Grass:
                    friction = rules.TyreFrictionGrass.GetValueForTyreType( m_currentTyres );
                    break;
            }

            // StartingGrip makes this 0 at the start instant, so grip builds over the first
            // seconds of the race.
            return friction * componentScale * drivingStyle * boostScale * tempScale * StartingGrip;
        }

        /// <summary>
        /// Distance a full tank lasts, from the rules for these tyres and this style, with the
        /// driver and boost fuel scales applied.
        /// </summary>
        public float GetFuelRangeMeters( EDrivingStyle drivingStyle )
        {
            return m_race.Rules.GetFuelRangeMeters( m_currentTyres, drivingStyle, GetDriverFuelScale(), GetBoostFuelScale() );
        }

        public float FuelRangeMeters
        {
            get
            {
                return GetFuelRangeMeters( m_currentDrivingStyle );
            }
        }

        /// <summary>
        /// Fuel left as a distance: range × remaining fraction, for example 300 km × 0.5 = 150 km.
        /// </summary>
        public float GetRemainingFuelDistance( EDrivingStyle drivingStyle )
        {
            return GetFuelRangeMeters( drivingStyle ) * m_fuel;
        }

        public float RemainingFuelDistance
        {
            get
            {
                return FuelRangeMeters * m_fuel;
            }
        }

        /// <summary>
        /// Fuel left in laps; 150 km on a 5 km track is 30 laps.
        /// </summary>
        public float RemainingFuelLaps
        {
            get
            {
                return RemainingFuelDistance / m_layout.TrackDistance;
            }
        }

        public float GetTyreRangeMeters( ETyreType tyreType )
        {
            return GetTyreRangeMeters( tyreType, m_currentDrivingStyle );
        }

        /// <summary>
        /// Distance a fresh set of this compound lasts with the given style, driver wear and boost.
        /// </summary>
        public float GetTyreRangeMeters( ETyreType tyreType, EDrivingStyle drivingStyle )
        {
            return m_race.Rules.GetTyreRangeMeters( tyreType, drivingStyle, GetDriverTyreWearScale(), GetBoostTyreWearScale() );
        }

        public float TyreRangeMeters
        {
            get
            {
                return GetTyreRangeMeters( m_currentTyres );
            }
        }

        /// <summary>
        /// Tyre life left in metres: range × condition.
        /// </summary>
        public float RemainingTyreDistance
        {
            get
            {
                return TyreRangeMeters * m_tyreCondition;
            }
        }

        public float RemainingTyreLaps
        {
            get
            {
                return RemainingTyreDistance / m_layout.TrackDistance;
            }
        }

        /// <summary>
        /// Metres left to the finish: LapCount × track length minus the distance covered.
        /// </summary>
        public float RemainingRaceDistance
        {
            get
            {
                return m_layout.TrackDistance * m_race.LapCount - TrackDistance;
            }
        }

        public float RemainingRaceLaps
        {
            get
            {
                return RemainingRaceDistance / m_layout.TrackDistance;
            }
        }

        public float Aero { get { return m_aero; } set { m_aero = value; } }
        public float Gearing { get { return m_gearing; } set { m_gearing = value; } }
        public ETyreType CurrentTyres { get { return m_currentTyres; } set { m_currentTyres = value; } }
        /// <summary>
        /// The setter recomputes the acceleration table, because driving style scales power, and
        /// notifies clients; setting the same value does nothing.
        /// </summary>
        public EDrivingStyle DrivingStyle
        {
            get
            {
                return m_currentDrivingStyle;
            }
            set
            {
                if ( m_currentDrivingStyle != value )
                {
                    m_currentDrivingStyle = value;
                    updateAccelerationScale( m_race.Rules, DrivingStyle );
                    m_race.rpcSetDrivingStyle( CarIndex, m_currentDrivingStyle );
                }
            }
        }

        public ETeamOrders CurrentTeamOrders { get { return m_currentTeamOrders; } set { m_currentTeamOrders = value; } }

        public float Fuel { get { return m_fuel; } }
        public ETyreType NextPitTyres { get { return m_nextPitTyres; } set { m_nextPitTyres = value; } }
        public float TyreCondition { get { return m_tyreCondition; } set { m_tyreCondition = value; } }

        /// <summary>
        /// Fraction of the current lap in 0..1, derived from TrackDistance; 0 when there is no
        /// layout.
        /// </summary>
        public float LapProgress
        {
            get
            {
                if ( m_layout == null ) return 0;
                return (TrackDistance % m_layout.TrackDistance) / m_layout.TrackDistance;
            }
        }

        /// <summary>
        /// Laps covered as a fraction, for example 2.5 halfway through lap 3.
        /// </summary>
        public float TotalLapProgress
        {
            get
            {
                if( m_layout == null ) return 0;
                return TrackDistance / m_layout.TrackDistance;
            }
        }

        /// <summary>
        /// Each boost scale is 1 plus the boost's modifier while a boost is active, and 1
        /// otherwise.
        /// </summary>
        protected float GetBoostOvertakeScale()
        {
            return 1f + (Boost != null && Boost.IsActive ? Boost.OvertakeModifier : 0f);
        }

        protected float GetBoostBlockScale()
        {
            return 1f + (Boost != null && Boost.IsActive ? Boost.BlockModifier : 0f);
        }

        protected float GetBoostSpeedScale()
        {
            return 1f + (Boost != null && Boost.IsActive ? Boost.SpeedModifier : 0f);
        }

        /// <summary>
        /// Uses the same SpeedModifier as GetBoostSpeedScale.
        /// </summary>
        protected float GetBoostAccelerationScale()
        {
            return 1f + (Boost != null && Boost.IsActive ? Boost.SpeedModifier : 0f);
        }

        protected float GetBoostCornerScale()
        {
            return 1f + (Boost != null && Boost.IsActive ? Boost.CornersModifier : 0f);
        }

        protected float GetBoostGripScale()
        {
            return 1f + (Boost != null && Boost.IsActive ? Boost.GripModifier : 0f);
        }

        protected float GetBoostWetnessFrictionScale()
        {
            return 1f + (Boost != null && Boost.IsActive ? Boost.WetnessModifier : 0f);
        }

        protected float GetBoostFuelScale()
        {
            return 1f + (Boost != null && Boost.IsActive ? Boost.FuelUseModifier : 0f);
        }

        protected float GetBoostTyreWearScale()
        {
            return 1f + (Boost != null && Boost.IsActive ? Boost.TyreUseModifier : 0f);
        }

        /// <summary>
        /// UpdateDriving drops brake inputs below this threshold unless a car is being followed.
        /// </summary>
        protected float GetDriverBrakingThreshold()
        {
            return m_race.Rules.DefaultBrakingThreshold;
        }

        protected float GetDriverOvertakingSpeedDelta()
        {
            return m_driverFactors.OvertakingSpeedDelta;
        }

        protected float GetDriverBlockingAggressiveness()
        {
            return m_driverFactors.BlockingAggressiveness;
        }

        protected float GetDriverSmoothness()
        {
            return m_driverFactors.OvertakeSmoothness;
        }

        /// <summary>
        /// Driver factors stored as offsets become multipliers here.
        /// </summary>
        protected float GetDriverFuelScale()
        {
            return 1f + m_driverFactors.FuelUseScale;
        }

        protected float GetDriverTyreWearScale()
        {
            return 1f + m_driverFactors.TyreWearScale;
        }

        protected float GetDriverWetnessFrictionScale()
        {
            return 1f + m_driverFactors.WetnessScale;
        }

        /// <summary>
        /// Pit stop time, at least 0.1 s. A broken-down car adds 1 / total reliability, and the
        /// result is scaled by the rules' time warp. Example: 2.5 s with reliability 0.5 gives 4.5
        /// s before the warp.
        /// </summary>
        protected float GetPitStopTime()
        {
            float time = Mathf.Max( m_carFactors.PitStopTime, 0.1f );

            if ( IsBrokenDown )
            {
                float reliability = m_stats.TotalReliability();
                time += 1f / reliability;
            }

            time *= m_race.Rules.TimeWarp;

            return time;
        }

        protected float GetCarComponentTopSpeedScale()
        {
            return m_carFactors.TopSpeed;
        }

        protected float GetCarComponentAccelerationScale()
        {
            return m_carFactors.Acceleration;
        }

        protected float GetCarComponentBrakingScale()
        {
            return m_carFactors.Deceleration;
        }

        protected float GetCarComponentGripScale()
        {
            return m_carFactors.Grip;
        }

        /// <summary>
        /// Below kLowSpeedCornerRadius (60 m) the narrow-corner scale applies; otherwise the
        /// wide-corner scale does.
        /// </summary>
        protected float GetCarComponentCornerSpeedScale( float cornerRadius )
        {
            if ( cornerRadius < kLowSpeedCornerRadius )
            {
                return m_carFactors.NarrowCornersSpeedScale;
            }
            else
            {
                return m_carFactors.WideCornersSpeedScale;
            }
        }

        // weights of each span; the closer the passed-over spans are to the car's position, the more influence they have
        public float GetSpanDataForPointOnCar( Vector2 worldPos2d, out int span0, out int span1 )
        {
            // Finds the two spans around a point on the car and the fraction of the way from the
            // first to the second, using signed distances that become ≤ 0 once a span is passed.
            // If the point is past the next span, it lies between the next and next-next spans: −2
            // and 6 give 2/8 = 0.25. Otherwise it lies between the passed span and the next: −3
            // and 9 give 0.25.
            int prevSpan = m_passedLine.TrackSpan;
            float prevDist = m_layout.GetDistanceToSpan( prevSpan, worldPos2d );
            int nextSpan = m_racingLine[0].TrackSpan;
            float nextDist = m_layout.GetDistanceToSpan( nextSpan, worldPos2d );
            int nextNextSpan = m_racingLine[1].TrackSpan;
            float nextNextDist = m_layout.GetDistanceToSpan( nextNextSpan, worldPos2d );

            if (nextDist < 0)
            {
                //Between next and nextnext
                span0 = nextSpan;
                span1 = nextNextSpan;
                return nextDist / (nextDist - nextNextDist);
            }
            else
            {
                //Between prev and next
                span0 = prevSpan;
                span1 = nextSpan;
                return prevDist / (prevDist - nextDist);
            }
        }

        /// <summary>
        /// True when any of the first numSpans spans (capped at the window length) has a MaxSpeed
        /// below speed.
        /// </summary>
        private bool doesRacingLineSpeedGoBelow( float speed, int numSpans )
        {
            for ( int i = 0; i < m_racingLine.Length && i < numSpans; ++i )
            {
                if ( m_racingLine[i].MaxSpeed < speed )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Total lateral movement of the planned line across the window, in line fractions.
        /// </summary>
        private float howMuchSteeringIsComingUp()
        {
            float s = 0f;
            for ( int i = 1; i < m_racingLine.Length; ++i )
            {
                s += Mathf.Abs( m_racingLine[i].Line - m_racingLine[i - 1].Line );
            }
            return s;
        }

        /// <summary>
        /// Length of the path through each span's own racing-line point (LinePosition2d) over the
        /// window; findBestLine divides by it.
        /// </summary>
        public float GetRacingLineLength()
        {
            float retVal = 0f;

            Span span = m_layout.GetSpan( m_racingLine[0].TrackSpan );
            Vector2 prevSpan = span.LinePosition2d;
            for ( int i = 1; i < m_racingLine.Length; i++ )
            {
                span = m_layout.GetSpan( m_racingLine[i].TrackSpan );
                Vector2 nextSpan = span.LinePosition2d;
                retVal += (nextSpan - prevSpan).Length();
                prevSpan = nextSpan;
            }

            return retVal;
        }

        /// <summary>
        /// Length of a path that holds lateral position t on every span of the window. findBestLine
        /// divides it by GetRacingLineLength, so a ratio near 1 means about as long as the racing
        /// line.
        /// </summary>
        public float GetLineLength( float t )
        {
            float retVal = 0f;

            Span span = m_layout.GetSpan( m_racingLine[0].TrackSpan );
            Vector2 prevSpan = (Vector2)span.GetPosition2d( t );
            for ( int i = 1; i < m_racingLine.Length; i++ )
            {
                span = m_layout.GetSpan( m_racingLine[i].TrackSpan );
                Vector2 nextSpan = (Vector2)span.GetPosition2d( t );
                retVal += (nextSpan - prevSpan).Length();
                prevSpan = nextSpan;
            }

            return retVal;
        }

        /// <summary>
        /// Steering target. It walks the planned points span by span from the car's position,
        /// spending the lookahead distance, and returns the point where the distance runs out,
        /// interpolated within the last segment. Each segment length is the distance from the
        /// previous point to the span. Example: a 14 m lookahead with a 10 m first segment
        /// continues 4 m into the next. If the window is shorter than the lookahead, the last
        /// planned point is returned.
        /// </summary>
        protected Vector2 GetSteeringTargetPos( float lookAhead )
        {
            float minLookAhead = kSteeringLookAheadMinDist;
            lookAhead = Math.Max( minLookAhead, lookAhead );

            Vector2 prevPos = m_position;

            if ( m_racingLine != null )
            {
                for ( int i = 0; i < m_racingLine.Length; ++i )
                {
                    int span = m_racingLine[i].TrackSpan;
                    float d = m_layout.GetDistanceToSpan( span, prevPos );
                    if (float.IsNaN(m_racingLine[i].Line)) throw new ArithmeticException("Racing span line is NaN");
                    var nextPos = m_layout.GetSpanPosition2d( span, m_racingLine[i].Line );
                    if ( lookAhead >= d )
                    {
                        lookAhead -= d;
                        prevPos = nextPos;
                    }
                    else
                    {
                        float f = lookAhead / d;
                        var result = Vector2.Lerp( prevPos, nextPos, f );
                        if ( float.IsNaN( result.x ) || float.IsNaN( result.y ) ) throw new ArithmeticException( "Steering target pos = NaN" );
                        return result;
                    }
                }
            }

            return prevPos;
        }

        /// <summary>
        /// Plain difference of LapDistance values; positive when the other car is further into the
        /// lap.
        /// </summary>
        public float GetLapDistToOtherCar( ServerCar otherCar )
        {
            return otherCar.LapDistance - LapDistance;
        }

        /// <summary>
        /// Bitmask of the cars registered on the next span and on the passed span; 0 for a garaged
        /// car.
        /// </summary>
        public uint GetOverlapCars()
        {
            if ( m_inGarage ) return 0;

            uint ret = m_layout.GetSpanCars( m_racingLine[0].TrackSpan );
            if ( m_passedLine.TrackSpan >= 0 )
            {
                ret |= m_layout.GetSpanCars( m_passedLine.TrackSpan );
            }

            return ret;
        }

        /// <summary>
        /// Crashes a car that keeps the throttle on while moving under 3 m/s for longer than the
        /// rules allow. Stuck time accumulates while stuck and drains at the same rate otherwise,
        /// so short stalls do not add up quickly. Retired, safety, finished and teammate-waiting
        /// cars are exempt.
        /// </summary>
        protected void UpdateStuck( float dt )
        {
            if ( !m_retired && !IsSafetyCar && !FinishedRace && !(m_isWaitingForOtherCarToPit > 0.0f) )
            {
                if ( m_accelerator > 0f && m_velocity.Length() < 3f )
                {
                    m_stuckTime += dt;

                    if ( m_stuckTime > m_race.Rules.TimeToCrashStuckCar )
                    {
                        Crash();
                    }
                }
                else
                {
                    m_stuckTime = Mathf.Max( 0f, m_stuckTime - dt );
                }
            }
        }

        /// <summary>
        /// Fires a scheduled breakdown once TrackDistance reaches the distance chosen by
        /// checkForBreakdowns. It is skipped when the race's IsFtue flag is set and outside
        /// WaitingToBreakDown.
        /// </summary>
        protected void UpdateBreakdowns()
        {
            if ( m_race.IsFtue ) return;

            if ( m_breakdownState != EBreakdownState.WaitingToBreakDown )
                return;

            if ( TrackDistance >= m_carBreakdownDistance )
            {
                breakdown();
            }
        }

        /// <summary>
        /// Set each race tick while TrackDistance is below the layout's
        /// DriveStraightAtStartDistance.
        /// </summary>
        public bool OnStartingStraight { get; private set; }
        /// <summary>
        /// Number of other cars in the first two spans of the window, from UpdateObstacles.
        /// </summary>
        public int Congestion { get; private set; }
        public bool Congested { get { return Congestion > k_highCongestionThreshold; } }
        /// <summary>
        /// Result for the last approaching car that UpdateObstacles evaluated.
        /// </summary>
        public bool CanOvertake { get; private set; }
        public bool AlongsideCar { get; private set; }
        /// <summary>
        /// Line deviation allowance that AvoidObstacles last used, kept for debugging.
        /// </summary>
        public float LineDeviationAIDebug { get; private set; }

        /// <summary>
        /// Turns the Blocked masks into a lateral plan. The masks of the first blocked span and of
        /// every span after it are merged. If any of them borders the pit box, the line is set to
        /// the pit-stop position there and to the centre elsewhere. If any are blocked, a route
        /// past them is searched. With a clear window the line eases back to the ideal, except on
        /// the starting straight for non-safety cars, which keep their grid lane.
        /// </summary>
        public void AvoidObstacles(float dt)
        {
            m_blockingLine = 1000.0f;
            m_slowDownForCar = null;
            int firstBlockedSpan = -1;

            SpanBlockers spanBlockData = new SpanBlockers();

            //Combine obstacle masks
            for (int i = 0; i < m_racingLine.Length; i++)
            {
                if (firstBlockedSpan < 0)
                {
                    // Until a blocked span is found, the variable holds the current span's mask,
                    // so with a clear window it ends as the clear last span.
                    spanBlockData = m_racingLine[i].Blocked;
                    if (!spanBlockData.IsClear)
                        firstBlockedSpan = i;
                }
                else
                {
                    spanBlockData.Merge(m_racingLine[i].Blocked);
                }
            }

            // Merging with an all-ones mask yields all ones, so any garage span after the first
            // blocked one leads to this branch.
            if (spanBlockData.IsPitGarage)
            {
                for (int i = firstBlockedSpan; i < m_racingLine.Length; i++)
                {
                    if (m_racingLine[i].Blocked.IsPitGarage)
                    {
                        m_racingLine[i].Line = m_layout.GetPitStopLinePosition(MyPitStopPoint);
                    }
                    else
                    {
                        m_racingLine[i].Line = 0.5f;
                    }
                }
            }
            else if (!spanBlockData.IsClear)
            {
                float lineDeviation;
                // On the starting straight the allowance is 1, so any gap whose path is shorter
                // than the racing line qualifies; elsewhere the allowance depends on the driving
                // style.
                if (OnStartingStraight)
                {
                    lineDeviation = 1f;
                }
                else
                {
                    lineDeviation = m_race.Rules.DrivingStyleOvertakeDistance.GetValueForDrivingStyle(m_currentDrivingStyle);
                }

                LineDeviationAIDebug = lineDeviation;

                findRoutePastBlockers(lineDeviation, dt, spanBlockData, firstBlockedSpan);
            }
            else if (!OnStartingStraight || IsSafetyCar)
            {
                driftBackToRacingLine(dt);
            }
        }

        /// <summary>
        /// Picks a lateral line past the merged blockers. If a gap is found, the blocked part of
        /// the window moves toward it at a rate set by driver smoothness, and on a straight the
        /// cars in the first blocked span may be told to block this car. If no gap is found, a car
        /// to slow down for is chosen. In both cases the blocked part of the line is then smoothed.
        /// </summary>
        private void findRoutePastBlockers(float lineDeviation, float dt, SpanBlockers spanBlockData, int firstBlockedSpan)
        {
            // A car needs three free sections (a quarter of the width) to pass.
            int kNumSpansToFitCar = 3;

            float lineStep = 1.0f / spanBlockData.Count;
            float bestLine = findBestLine(lineDeviation, spanBlockData, kNumSpansToFitCar, lineStep);

            if (bestLine >= 0f)
            {
                //Input smoothing
                for (int i = firstBlockedSpan; i < m_racingLine.Length; i++)
                {
                    RacingSpan span = m_racingLine[i];
                    // The smoothing step is dt divided by ServerRace.k_tickRate.
                    float dt60 = dt / ServerRace.k_tickRate;
                    // Moves each blocked span's line part of the way to bestLine; higher
                    // smoothness moves it faster.
                    span.Line += (bestLine - span.Line) * GetDriverSmoothness() * dt60;
                    m_racingLine[i] = span;
                }

                // The cars ahead are asked to defend only on straights.
                if (OnStraight)
                {
                    pickCarToGetBlockedBy(firstBlockedSpan);
                }
            }
            else
            {
                pickCarToSlowDownFor(firstBlockedSpan);
            }

            smoothRacingLine(dt, firstBlockedSpan);
        }

        /// <summary>
        /// Scores each three-section gap by its centre line. testLine starts at 1.5 / 12 = 0.125,
        /// the centre of sections 0 to 2, and steps by 1/12, ending at 0.875 for sections 9 to 11.
        /// A gap wins when its path-length ratio to the racing line is the lowest and is under
        /// lineDeviation; separately, the gap closest to the current line is tracked. If the lowest
        /// ratio (or the allowance itself, when nothing beat it) is above 0.95, the closest gap is
        /// used instead, which is −1 when no gap was clear.
        /// </summary>
        private float findBestLine(float lineDeviation, SpanBlockers spanBlockData, int kNumSpansToFitCar, float lineStep)
        {
            float bestLine = -1f;
            float bestDiff = -1f;
            float racingLineLength = GetRacingLineLength();

            float lineDeltaMin = 1f;
            float lineDeltaMinAbs = lineDeviation;

            float testLine = lineStep * kNumSpansToFitCar * 0.5f;
            for (int i = kNumSpansToFitCar - 1; i < spanBlockData.Count; i++, testLine += lineStep)
            {
                if (!spanBlockData.IsGapClear(kNumSpansToFitCar, i))
                    continue;

                float racingLineDiff = GetLineLength(testLine);
                float lineDeltaAbs = racingLineDiff / racingLineLength;

                //Using distance from current racing line
                if (lineDeltaAbs < lineDeltaMinAbs)
                {
                    lineDeltaMinAbs = lineDeltaAbs;
                    bestLine = testLine;
                }

                //Using absolute distance from centre of track
                float lineDelta = Mathf.Abs(testLine - m_racingLine[0].Line);
                if (lineDelta < lineDeltaMin)
                {
                    lineDeltaMin = lineDelta;
                    bestDiff = testLine;
                }
            }

            if (lineDeltaMinAbs > 0.95f)
            {
                bestLine = bestDiff;
            }

            return bestLine;
        }

        /// <summary>
        /// Considers each car marked in the first blocked span that still has tyre life and is
        /// within 10 m/s of this car's speed. This car becomes its m_carToBlock when that car has
        /// no current target, or when this car is faster than the current one, provided the other
        /// car is more than 4.374 m (0.9 car lengths) ahead in lap distance. The 0.5 s timer must
        /// be refreshed every tick for the choice to persist.
        /// </summary>
        private void pickCarToGetBlockedBy(int firstBlockedSpan)
        {
            var spinfo = m_racingLine[firstBlockedSpan].Blocked;
            for (int i = 0; i < spinfo.Count; i++)
            {
                int otherCarIndex = spinfo[i];

                if (otherCarIndex >= 0)
                {
                    var otherCar = m_race.Cars.GetCar(otherCarIndex);

                    if (otherCar.TyreCondition <= 0f)
                        continue;

                    if (Speed > otherCar.Speed - 10f && Speed < otherCar.Speed + 10f)
                    {
                        if ((otherCar.m_carToBlock == null || Speed > otherCar.m_carToBlock.Speed))
                        {
                            float otherCarAvgLap = GetLapDistToOtherCar(otherCar);

                            if (otherCarAvgLap > 1.8f * kCarHalfLength)
                            {
                                otherCar.m_carToBlock = this;
                                otherCar.m_carToBlockTime = 0.5f; //Debouncifier
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the car in the first blocked span that demands the hardest braking, measured as
        /// (TrackSpeed − target speed) / time. The time stays 1 because GetMaxSpeedToOtherCar does
        /// not change it. Cars already slowing for this one and cars stopped in the pits are
        /// skipped, so two cars do not wait on each other.
        /// </summary>
        private void pickCarToSlowDownFor(int firstBlockedSpan)
        {
            float bestBrakePressure = 0f;
            var spinfo = m_racingLine[firstBlockedSpan].Blocked;

            for (int i = 0; i < spinfo.Count; i++)
            {
                int otherCarIndex = spinfo[i];

                if (otherCarIndex >= 0)
                {
                    var otherCar = m_race.Cars.GetCar(otherCarIndex);

                    float othercarTime = 1.0f, maxBrake = 0.0f;
                    float speed = GetMaxSpeedToOtherCar(otherCar, ref othercarTime, ref maxBrake);

                    float brakePressure = (TrackSpeed - speed) / othercarTime;

                    // The first candidate is taken whatever its pressure, because m_slowDownForCar
                    // starts null.
                    bool betterToSlowDown = m_slowDownForCar == null || brakePressure > bestBrakePressure;

                    if (betterToSlowDown && otherCar.m_slowDownForCar != this && Mathf.Approximately(otherCar.m_doingPitStop, 0.0f))
                    {
                        bestBrakePressure = brakePressure;
                        m_slowDownForCar = otherCar;
                    }
                }
            }
        }

        /// <summary>
        /// Smooths the line behind and through the blocked part. Spans before the first blocked one
        /// drift toward their ideal line by a fraction dt. From the first blocked span on, each
        /// point moves 1% toward where the straight line from the previous output point to the next
        /// span's point crosses this span, limited by the span's ClampLine with the car's half
        /// width.
        /// </summary>
        private void smoothRacingLine(float dt, int firstBlockedSpan)
        {
            RacingSpan prevOut = m_passedLine;

            // Needs a valid passed span and a positive step.
            if (prevOut.TrackSpan >= 0 && dt > 0f)
            {
                for (int i = 0; i < m_racingLine.Length - 1; ++i)
                {
                    RacingSpan curr = m_racingLine[i];
                    Span currSpan = m_layout.GetSpan(curr.TrackSpan);

                    if (i < firstBlockedSpan)
                    {
                        curr.Line += (currSpan.Line - curr.Line) * dt; //slowly go back towards racing line spline
                        m_racingLine[i] = curr;
                    }

                    if (i >= firstBlockedSpan)
                    {
                        RacingSpan next = m_racingLine[i + 1];
                        Span prevSpan = m_layout.GetSpan(prevOut.TrackSpan);
                        Span nextSpan = m_layout.GetSpan(next.TrackSpan);

                        float outLine0, outLine1;
                        if (MathHelpers.IntersectLines(currSpan.Left, currSpan.Right, prevSpan.GetPosition(prevOut.Line), nextSpan.GetPosition(next.Line), out outLine0, out outLine1))
                        {
                            float K = currSpan.ClampLine(curr.Line + 0.01f * (outLine0 - curr.Line), kCarHalfWidth);
                            curr.Line = K;
                            m_racingLine[i] = curr;
                        }

                        prevOut = curr;
                    }
                }
            }
        }

        private void pullOverToAllowTeamMatePast(float dt)
        {
            float line = m_racingLine[0].Line < 0.5f ? 0.2f : 0.8f;
            for (int i = 0; i < m_racingLine.Length; i++)
            {
                RacingSpan span = m_racingLine[i];
                span.Line += (line - span.Line) * dt;
                m_racingLine[i] = span;
            }
        }

        /// <summary>
        /// Eases each span's line toward the track's ideal line at rate dt. When blocking a car
        /// behind on a straight (and not congested on the starting straight), the target shifts
        /// toward that car's line by the blocking aggressiveness and the rate rises by up to
        /// double. Example: aggressiveness 0.5 aims halfway between the ideal line and the other
        /// car's, at 1.5 × dt.
        /// </summary>
        private void driftBackToRacingLine(float dt)
        {
            for (int i = 0; i < m_racingLine.Length; i++)
            {
                RacingSpan racingSpan = m_racingLine[i];
                Span span = m_layout.GetSpan(racingSpan.TrackSpan);
                float idealLine = span.Line;
                float speedInterpolation = 1f;

                if (m_carToBlock != null && OnStraight)
                {
                    // Blocking is allowed everywhere except on the starting straight while
                    // congested.
                    if (!OnStartingStraight || !Congested)
                    {
                        var aggro = GetDriverBlockingAggressiveness() * GetBoostBlockScale();
                        idealLine = Mathf.Lerp(idealLine, m_carToBlock.GetRacingLineSpan(0).Line, aggro);
                        speedInterpolation = Mathf.Lerp(1f, 2f, aggro);
                        m_blockingLine = idealLine; // debugging stuff to show line we're blocking with
                    }
                }

                racingSpan.Line += (idealLine - racingSpan.Line) * speedInterpolation * dt;
                m_racingLine[i] = racingSpan;
            }
        }

        /// <summary>
        /// Sends the new style, then sets DrivingStyle; the setter also notifies clients and
        /// recomputes acceleration.
        /// </summary>
        public void SetAndSendDrivingStyle( EDrivingStyle style )
        {
            if ( DrivingStyle != style )
            {
                m_race.rpcSetDrivingStyle( CarIndex, style );
                DrivingStyle = style;
            }
        }

        /// <summary>
        /// Strategy for each tick. The safety car heads for the pits once no broken-down cars are
        /// on track and stays out otherwise, and under the safety car, attacking cars drop to
        /// Neutral. AI cars do not pit on the final lap. Otherwise an AI car requests a pit when
        /// less than 1.4 laps of tyre remain and the tyres will not last to 1 km before the finish,
        /// provided no teammate already wants to pit. AIBot cars also run attack bursts.
        /// </summary>
        protected void UpdateAI( float dt )
        {
            if ( IsSafetyCar )
            {
                if ( m_race.BrokenDownCarsOnTrack == 0 )
                {
                    PittingThisLap = true; //kick off
                }
                else
                {
                    PittingThisLap = false;
                    // Releases the parked safety car; its stop timer was float.MaxValue.
                    m_doingPitStop = 0f;
                }
            }
            else if ( m_race.IsSafetyCarActive )
            {
                if ( m_currentDrivingStyle == EDrivingStyle.Attack )
                {
                    m_overtakeTimer = 0f;
                    SetAndSendDrivingStyle( EDrivingStyle.Neutral );
                }
            }

            if ( !IsAI ) return;

            //laps
            if ( CurrentLap == m_race.LapCount )
            {
                PittingThisLap = false;
            }
            else if ( !PittingThisLap && !InPitLane && RemainingTyreLaps < 1.4f && (RemainingRaceDistance - 1000f) > RemainingTyreDistance )
            {
                if ( m_race.Cars.GetNumCarsWantingToPitForTeam( TeamIndex ) == 0 )
                {
                    PittingThisLap = true;
                    // New tyres are chosen for the weather; the second argument is true when more
                    // than 3 laps remain.
                    m_nextPitTyres = m_race.Weather.ChooseBestTyresForWeather( this, RemainingRaceLaps > 3f );
                }
            }

            if ( Type == ECarType.AIBot )
            {
                if ( !FinishedRace )
                {
                    // m_overtakeTimer counts down continuously. A positive value means attack, and
                    // after a burst it must fall to −20 (20 s later) before another burst starts.
                    m_overtakeTimer -= dt;

                    if ( m_overtakeTimer > 0f )
                    {
                        SetAndSendDrivingStyle( EDrivingStyle.Attack );
                    }
                    else
                    {
                        SetAndSendDrivingStyle( EDrivingStyle.Neutral );

                        // A burst needs tyres suited to the track (wets, or any tyre on a dry
                        // track), no braking, more than 20% tyre life and no safety car.
                        bool tyres = m_currentTyres == ETyreType.Wet || m_race.Weather.Wetness == AITrackWetness.Dry;
                        if ( m_brake == 0f && m_tyreCondition > 0.2f && tyres && !m_race.IsSafetyCarActive )
                        {
                            bool canOvertake = m_carToOvertake != null && !m_carToOvertake.IsSafetyCar && !m_carToOvertake.IsOnSameTeam( this );
                            bool enoughFuel = RemainingFuelDistance > (RemainingRaceDistance + 1000);
                            bool enoughTyres = RemainingTyreLaps > 2 || RemainingTyreDistance > (RemainingRaceDistance + 1000);

                            // A 5 s burst starts when there is a car to pass that is from another
                            // team and is not the safety car, and when fuel and tyres reach the
                            // finish with 1 km to spare (or the tyres have over 2 laps left).
                            if ( m_overtakeTimer < -20 && canOvertake && enoughFuel && enoughTyres )
                            {
                                m_overtakeTimer = 5;
                            }
                            else
                            {
                                // On the final lap with more than 1.5 laps of fuel, a burst starts
                                // without the cooldown or a target car.
                                if ( RemainingRaceLaps < 1 && RemainingFuelLaps > 1.5f )
                                {
                                    m_overtakeTimer = 5;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Planes bounding a car in its own frame (x right, y forward), with unit normals and
        /// offsets of minus the half extents. CollideWithCar treats a negative distance from a
        /// plane as penetration.
        /// </summary>
        protected static Plane2d[] carBoxPlanes = new Plane2d[]
        {
            new Plane2d (-1.0f, 0.0f, -kCarHalfWidth),
            new Plane2d (1.0f, 0.0f, -kCarHalfWidth),
            new Plane2d (0.0f, -1.0f, -kCarHalfLength),
            new Plane2d (0.0f, 1.0f, -kCarHalfLength)
        };

        /// <summary>
        /// Steering target as a 3D point at a fixed height of 1, using the same lookahead as
        /// UpdateDriving.
        /// </summary>
        public Vector3 TrackTargetPos()
        {
            var targetPos = GetSteeringTargetPos( m_velocity.Length() * kSteeringLookAheadScale );

            return new Vector3( targetPos.x, 1f, targetPos.y );
        }

        /// <summary>
        /// Point across the next span at the current blocking line.
        /// </summary>
        public Vector3 BlockingPositionInSpan()
        {
            return m_layout.GetSpanPosition( m_racingLine[0].TrackSpan, m_blockingLine );
        }

        /// <summary>
        /// Up vector of the wheel quad: the sum of the normals of two triangles (wheels 0-2-1 and
        /// 3-1-2), normalised. It uses the wheel positions from the last UpdateTransforms.
        /// </summary>
        public Vector3 WheelUpDirection()
        {
            Vector3 up = Vector3.Cross( m_wheels[2].m_posWorld - m_wheels[0].m_posWorld, m_wheels[1].m_posWorld - m_wheels[0].m_posWorld );
            up += Vector3.Cross( m_wheels[1].m_posWorld - m_wheels[3].m_posWorld, m_wheels[2].m_posWorld - m_wheels[3].m_posWorld );
            up.Normalize();

            return up;
        }

        /// <summary>
        /// One race tick for the car, in a fixed order: obstacle and line planning (not in
        /// qualifying), timers, driving inputs, AI strategy, then wear, stuck and breakdown checks
        /// for racing cars other than the safety car. The physics step is not part of this method.
        /// Cars removed from the track are skipped entirely.
        /// </summary>
        public void RaceUpdate( float dt )
        {
            if ( RemovedFromTrack )
            {
                return;
            }

            if ( IsQualifying && IsSafetyCar )
            {
                throw new Exception( "Safety car is running a lap in qualifying mode, meaning they're going to crash into everyone" );
            }

            if ( !IsQualifying )
            {
                // The starting-straight flag compares TrackDistance with the layout's start
                // distance.
                OnStartingStraight = TrackDistance < m_race.TrackLayout.DriveStraightAtStartDistance;

                UpdateObstacles();
                AvoidObstacles( dt );
            }

            // Lap time runs in race time: dt divided by the rules' time warp.
            m_lapTime += dt / m_race.Rules.TimeWarp;
            // These timers count down to 0 and stay there.
            m_pullOver = Mathf.Max( 0.0f, m_pullOver - dt );
            m_pitWait = Mathf.Max( 0.0f, m_pitWait - dt );
            m_isWaitingForOtherCarToPit = Mathf.Max( 0.0f, m_isWaitingForOtherCarToPit - dt );
            m_damageCooldown = Mathf.Max( 0.0f, m_damageCooldown - dt );

            // m_prevDrivingStyle holds last tick's style, so a change resets the counter.
            if ( m_currentDrivingStyle != m_prevDrivingStyle )
            {
                m_drivingStyleTime = 0f;
            }
            else
            {
                m_drivingStyleTime += dt;
            }
            m_prevDrivingStyle = m_currentDrivingStyle;

            // m_carToBlock expires 0.5 s after the choosing car last refreshed it.
            if ( m_carToBlockTime > 0 )
            {
                m_carToBlockTime -= dt;

                if ( m_carToBlockTime <= 0 )
                {
                    m_carToBlockTime = 0;
                    m_carToBlock = null;
                }
            }

            //Compute driving inputs
            UpdateDriving( dt );
            //Compute AI driving outputs
            UpdateAI( dt );
            //Compute tyre usage
            if ( !IsQualifying && !IsSafetyCar )
            {
                UpdateTyresAndFuel( dt, Speed );
                UpdateStuck( dt );
                UpdateBreakdowns();
            }

            NumTicks++;
        }

        /// <summary>
        /// Computes accelerator, brake and steering, advances the racing-line window and triggers
        /// track-point events. In order: time to each planned span at the current speed; target
        /// speed from the next span with the consistency, pit-lane, safety-car and following caps;
        /// throttle and brake to reach that speed; the pit stop countdown; braking for corners from
        /// span 4 onward; the brake threshold and retirement handling; the hard stop; passing a
        /// span; and steering toward the lookahead target.
        /// </summary>
        public void UpdateDriving(float dt)
        {
            float speed = m_velocity.Length();

            if (speed > 0.0f)
            {
                float invSpeed = 1 / speed;
                float time = 0.0f;
                Vector2 prevPos = m_position;

                for (int i = 0; i < m_racingLine.Length; ++i)
                {
                    // Time is the straight-line distance between planned points divided by the
                    // current speed; at rest the loop is skipped to avoid dividing by 0, so
                    // earlier times remain.
                    var nextPos = m_layout.GetSpanPosition2d(m_racingLine[i].TrackSpan, m_racingLine[i].Line);
                    time += (nextPos - prevPos).Length() * invSpeed;
                    m_racingLine[i].Time = time;
                    prevPos = nextPos;
                }
            }

            MaxSpeed = m_racingLine[0].MaxSpeed;
            if (float.IsNaN(MaxSpeed))
                throw new Exception("NaN 1");

            // Off straights the corner speed is scaled by the lap's cornering consistency, which
            // randomiseLapQuality sets between 1 − c and 1 + c.
            if (!OnStraight)
                MaxSpeed *= CorneringConsistency;
            if (float.IsNaN(MaxSpeed))
                throw new Exception("NaN 2");

            int kLookAheadSpans = 4;
            // The span after the next ends in a slow pit-lane point, so the 150 km/h limit starts
            // one span early.
            if (m_layout.TrackPoints[m_layout.GetSpanEndTrackPoint(m_racingLine[1].TrackSpan)].IsPitLaneSlow)
            {
                MaxSpeed = Mathf.Min(MaxSpeed, kPitLaneMaxSpeed);
                if (float.IsNaN(MaxSpeed))
                    throw new Exception("NaN 3");
            }
            else if (m_race.IsSafetyCarActive)
            {
                MaxSpeed = Mathf.Min(MaxSpeed, kSafetyActiveMaxSpeed);
                if (float.IsNaN(MaxSpeed))
                    throw new Exception("NaN 4");
            }

            //Avoid cars
            float brakeScale = 1f;
            // Both stay 1 because GetMaxSpeedToOtherCar returns them unchanged, so the brake below
            // is clamped to 0..1.
            float brakeScale2 = 1f;

            if (m_slowDownForCar != null)
            {
                MaxSpeed = Math.Min(MaxSpeed, GetMaxSpeedToOtherCar(m_slowDownForCar, ref brakeScale, ref brakeScale2));
                if (float.IsNaN(MaxSpeed))
                    throw new Exception("NaN 5");
            }

            // From standstill the car launches at full throttle.
            if (speed == 0f)
            {
                m_accelerator = 1f;
                m_brake = 0f;
            }
            else
            {
                float maxAccel = GetMaxAcceleration(speed);
                float maxDecel = GetMaxDeceleration(speed);

                if (maxAccel > 0f)
                {
                    // Throttle is the speed shortfall divided by the available acceleration:
                    // target 50, speed 45 and 10 m/s² give 0.5.
                    m_accelerator = Mathf.Clamp01((MaxSpeed - speed) / maxAccel);

                    if (float.IsNaN(m_accelerator))
                        throw new Exception(string.Format("m_accelerator is somehow NaN maxAccel={0}, MaxSpeed={1}, speed={2}", maxAccel, MaxSpeed, speed));
                }
                else
                {
                    m_accelerator = 0f;
                }

                if (maxDecel > 0f && brakeScale > 0f)
                {
                    // Brake is the excess speed divided by the available deceleration: 60 against
                    // a target of 50 with 20 m/s² gives 0.5.
                    m_brake = Mathf.Clamp((speed - MaxSpeed) / maxDecel / brakeScale, 0f, brakeScale2);

                    if (float.IsNaN(m_brake))
                        throw new Exception("m_accelerator is somehow NaN");
                }
                else
                {
                    m_brake = 0f;
                }
            }

            // During a stop the car brakes fully. The stop profile (tyres, repairs, boost) is
            // applied when the remaining time crosses 1 s. At 0 the timer restarts from m_pitWait,
            // so the car stays parked while a car behind keeps refreshing that 0.1 s wait.
            if (m_doingPitStop > 0f)
            {
                m_brake = 1f;

                if (!IsSafetyCar)
                {
                    float pitTimeRemainingBefore = m_doingPitStop;
                    m_doingPitStop -= dt;
                    if (m_doingPitStop < 1.0f && pitTimeRemainingBefore >= 1.0f)
                    {
                        SetPitStopProfile();
                    }

                    if (m_doingPitStop <= 0f)
                    {
                        m_doingPitStop = m_pitWait;
                    }
                }
            }

            // Corner braking from span 4 onward compares the time needed, (speed − limit) /
            // deceleration, with the time to reach the span. Example: 60 m/s toward a 30 m/s span
            // at 20 m/s² needs 1.5 s; if the span is 3 s away the brake is 0.5. The strongest
            // demand wins.
            for (int i = kLookAheadSpans; i < m_racingLine.Length; ++i)
            {
                float racingLineSpanMaxSpeed = m_racingLine[i].MaxSpeed;

                //sometimes the max speed might include 2 spans where we're driving in a straight line into the pits etc
                if (i == kLookAheadSpans && m_layout.TrackPoints[m_layout.GetSpanEndTrackPoint(m_racingLine[i].TrackSpan)].IsPitLaneSlow)
                {
                    // This span is held to the pit limit even when its own MaxSpeed is higher.
                    racingLineSpanMaxSpeed = kPitLaneMaxSpeed;
                }

                if (racingLineSpanMaxSpeed < speed)
                {
                    float timeToCorner = m_racingLine[i].Time;
                    if (timeToCorner > 0f)
                    {
                        float cornerMaxDecel = GetMaxDeceleration(speed);
                        float cornerMaxSpeedTime = (speed - racingLineSpanMaxSpeed) / cornerMaxDecel;
                        float brake = Mathf.Clamp01(cornerMaxSpeedTime / timeToCorner);
                        m_brake = Mathf.Max(m_brake, brake);
                    }
                }
            }

            float driverBrakingThreshold = GetDriverBrakingThreshold();

            // Braking below the driver's threshold is dropped unless a car is being followed.
            if (m_brake < driverBrakingThreshold)
            {
                if (m_slowDownForCar == null)
                {
                    m_brake = 0;
                }
            }

            // Throttle and brake are exclusive, and the brake wins.
            if (m_brake > 0)
            {
                m_accelerator = 0;
            }

            //'Brake' after a crash
            if (m_retired)
            {
                // A retired car coasts with a brake of at most 0.2 (less when TrackSpeed is
                // lower). After the removal delay it goes to the garage and clients are told.
                m_accelerator = 0;
                m_brake = Mathf.Min(0.2f, TrackSpeed);

                if (m_retiredRemoveDelay > 0f)
                {
                    m_retiredRemoveDelay -= dt;

                    if (m_retiredRemoveDelay <= 0f)
                    {
                        m_retiredRemoveDelay = 0f;

                        MoveToGarage();
                        m_race.rpcRemoveCarFromTrack(this);
                    }
                }
            }

            if (float.IsNaN(m_accelerator))
            {
                throw new ArithmeticException("Division by zero when calculating acceleration");
            }

            if (float.IsNaN(m_brake))
            {
                throw new ArithmeticException("Division by zero when calculating braking");
            }

            float doingPitstopTime = m_doingPitStop;
            // Hard stop while stopped in the pits, waiting for the teammate, or garaged.
            m_hardStop = doingPitstopTime > 0f || m_isWaitingForOtherCarToPit > 0f || m_inGarage;
            // The next span counts as passed once its signed distance is 0 or less.
            if (m_layout.GetDistanceToSpan(m_racingLine[0].TrackSpan, m_position) <= 0)
            {
                // Shifts the passed spans back by one.
                m_passedPassedTrackSpan = m_passedLine.TrackSpan;
                m_passedLine = m_racingLine[0];

                // Events fire only on the first span of a track point, so each point triggers once
                // per pass.
                int trackPoint = m_layout.GetSpanStartTrackPoint(m_passedLine.TrackSpan);
                bool isStartOfTrackPoint = m_layout.GetPointFirstSpan(trackPoint) == m_passedLine.TrackSpan;
                AITrackPoint.EType trackPointType = m_layout.GetPointType(trackPoint);

                if (isStartOfTrackPoint)
                {
                    // Safety car: while out on track, every track-point start activates the
                    // safety-car period. Once it is heading in, the pit start ends the period and
                    // its own pit box parks it.
                    if ( IsSafetyCar )
                    {
                        if ( PittingThisLap )
                        {
                            if ( trackPointType == AITrackPoint.EType.PitStart )
                            {
                                m_race.IsSafetyCarActive = false;
                            }
                            else if ( trackPointType == MyPitStopType )
                            {
                                StartPitting();
                            }
                        }
                        else
                        {
                            m_race.IsSafetyCarActive = true;
                        }
                    }
                    else if (trackPointType == MyPitStopType && PittingThisLap)
                    {
                        // A regular car reaching its pit box on a pitting lap.
                        StartPitting();
                    }
                    else if (trackPoint == MyPitStopPointIndex - 1 && PittingThisLap)
                    {
                        //I'm approaching my pit stop point - if I have a teammate currently stopped, I need to pull back to let him move forward and swap with me
                        var otherCar = m_race.Cars.GetCar(TeamIndex, DriverIndex == 0 ? 1 : 0);
                        if ( otherCar.m_doingPitStop > 0 )
                        {
                            // At the point before its box, with the teammate still stopped, the
                            // car waits for the teammate's remaining time plus 0.4 s. Cars of type
                            // AI are moved into the box; other cars wait 7.29 m (1.5 car lengths)
                            // behind it.
                            m_isWaitingForOtherCarToPit = otherCar.m_doingPitStop + 0.4f;

                            if ( Type == ECarType.AI )
                            {
                                TeleportToTeamPits();
                            }
                            else
                            {
                                TeleportToTeamPitsWaiting();
                            }
                        }
                    }
                    else if (trackPointType == AITrackPoint.EType.StartSector)
                    {
                        // A sector line records a time and may schedule a breakdown.
                        finishSector();
                    }
                    else if (trackPointType == AITrackPoint.EType.StartLine ||
                        trackPointType == AITrackPoint.EType.PitLaneStartLine)
                    {
                        // The start line, or its pit-lane counterpart, completes a lap.
                        finishLap();
                    }
                }

                // Shifts the window down by one; the tail is refilled below.
                for (int i = 1; i < m_racingLine.Length; ++i)
                {
                    m_racingLine[i - 1] = m_racingLine[i];
                }

                // Chooses the span after the current tail. When pitting and not on the last lap,
                // the car enters the pit lane at the first span after the main loop. From the last
                // span in the layout it continues at the pit-lane end span. Within the pit lane it
                // moves to the next span; in the main loop it wraps, so with 500 main-loop spans,
                // tail 499 becomes 0.
                int nextSpan = m_racingLine[m_racingLine.Length - 1].TrackSpan;
                var trackPointatSpansEnd = m_layout.GetPointType(m_layout.GetSpanEndTrackPoint(nextSpan));
                if (PittingThisLap && trackPointatSpansEnd == AITrackPoint.EType.PitStart && CurrentLap < m_race.LapCount)
                {
                    //If this is the last lap, pass through the pit lane normally.
                    nextSpan = m_layout.NumMainLoopSpans;
                }

                else if (nextSpan == m_layout.NumSpans - 1)
                {
                    //At end of main loop and entering pit lane
                    nextSpan = m_layout.GetPitLaneEndSpan();
                }
                else if (nextSpan >= m_layout.NumMainLoopSpans) //We are in pit lane
                {
                    nextSpan++;
                }
                else
                {
                    //We are in main loop
                    nextSpan = (nextSpan + 1) % m_layout.NumMainLoopSpans;  // roll to beginning of track
                }

                // The new tail starts on the layout's racing line with its corner speed limit.
                float racingLine = m_layout.GetSpanRacingLine(nextSpan);
                float maxSpeed = GetMaxSpeedForCorner(m_layout.GetSpan(nextSpan).Radius);

                // On a congested starting straight the new span keeps the previous span's line, so
                // cars hold their lanes.
                if (OnStartingStraight && Congested && !IsSafetyCar)
                {
                    racingLine = m_racingLine[m_racingLine.Length - 2].Line;
                }

                m_racingLine[m_racingLine.Length - 1] = new RacingSpan
                {
                    Line = racingLine,
                    TrackSpan = (short)nextSpan,
                    MaxSpeed = maxSpeed
                };
            }

            // modulate velocity direction towards racing line
            var pos = GetSteeringTargetPos(m_velocity.Length() * kSteeringLookAheadScale);
            var localPos = WorldPosToLocal(pos);

            // Steering is the target's bearing in the car frame divided by 45°, then clamped. A
            // target 1 m right and 10 m ahead is atan2(1, 10) ≈ 0.0997 rad, giving 0.127.
            m_steering = Mathf.Clamp(Mathf.Atan2(localPos.x, localPos.y) / kSteeringLimit, -1f, 1f);

            if (float.IsNaN(m_steering))
                throw new DivideByZeroException("Divide by zero when calculating m_steering");
        }

        /// <summary>
        /// Handles a start-line crossing. The first crossing from the grid (lap 0) only starts lap
        /// 1. In qualifying, a completed lap is recorded as a run: players then restart on the next
        /// compound still needed, or finish on the tyres chosen for the weather, while other cars
        /// stop after one run. In the race, lap quality is redrawn and the best lap updated. Then
        /// the lap counter advances, a sector is recorded and the lap timer resets.
        /// </summary>
        private void finishLap()
        {
            if (m_lap > 0)
            {
                // Records the fuel left at this crossing.
                fuelAtLastLap = Fuel;
                m_lastLapTime = m_lapTime;

                if (IsQualifying)
                {
                    if (m_lap >= 1)
                    {
                        // Only the first run sets BestQualifyingLapTime and the tuning kept for
                        // the race.
                        if (m_qualifyingRuns.Count == 0)
                        {
                            BestQualifyingLapTime = m_lapTime;
                            m_bestLapAerodynamicsFactor = m_aero;
                            m_bestLapGearingFactor = m_gearing;
                        }

                        m_qualifyingRuns.Add(new QualifyingRun(CurrentTyres, LastLapTime));

                        if (IsPlayer)
                        {
                            int numSoftRuns = 0, numHardRuns = 0, numWetRuns = 0;
                            foreach (var run in m_qualifyingRuns)
                            {
                                if (run.Tyres == ETyreType.Soft) numSoftRuns++;
                                if (run.Tyres == ETyreType.Hard) numHardRuns++;
                                if (run.Tyres == ETyreType.Wet) numWetRuns++;
                            }

                            if (!HasFinishedQualifyingRuns)
                            {
                                if (numSoftRuns < m_race.Rules.QualifyingLapsSoft)
                                {
                                    CurrentTyres = ETyreType.Soft;
                                }
                                else if (numHardRuns < m_race.Rules.QualifyingLapsHard)
                                {
                                    CurrentTyres = ETyreType.Hard;
                                }
                                else if (numWetRuns < m_race.Rules.QualifyingLapsWet)
                                {
                                    CurrentTyres = ETyreType.Wet;
                                }

                                startFlyingLap();

                                m_sectorTimes.Clear();
                                // Set to −1 so the increment below leaves the counter at 0: the
                                // restarted flying lap needs a start-line crossing before it is
                                // timed.
                                m_lap = -1;
                            }
                            else
                            {
                                startFlyingLap();
                                SetQualifyingTyres(m_race.Weather.ChooseBestTyresForWeather(this, false));
                                StopQualify();
                            }
                        }
                        else
                        {
                            StopQualify();
                        }
                    }
                }
                else
                {
                    if (m_lap >= 1)
                    {
                        randomiseLapQuality();
                        BestLapTime = Mathf.Min(m_lapTime, BestLapTime);
                    }
                }

                // Checked before the increment below, so this reacts at a crossing made after the
                // counter has already passed LapCount.
                if (FinishedRace)
                {
                    if (IsPlayer)
                    {
                        m_race.CarHasFinishedRace(this);
                    }

                    // A finished car switches to Conserve through the property, which notifies
                    // clients.
                    DrivingStyle = EDrivingStyle.Conserve;
                }
            }

            m_lap++;
            finishSector();
            m_lapTime = 0.0f;
        }

        /// <summary>
        /// Enters the pit box. It tells clients which tyres to fit, teleports the car into the box
        /// and stops it. A regular car gets its stop time and clears its pitting flag, which
        /// rebuilds the line; the safety car parks indefinitely.
        /// </summary>
        private void StartPitting()
        {
            m_race.rpcBeginPitStop(CarIndex, NextPitTyres);
            TeleportToTeamPits();
            m_isWaitingForOtherCarToPit = 0;
            m_hardStop = true;

            if ( IsSafetyCar )
            {
                m_doingPitStop = float.MaxValue;
            }
            else
            {
                PittingThisLap = false;
                m_doingPitStop = GetPitStopTime();
            }
        }

        /// <summary>
        /// Fuel at the last lap crossing; set in finishLap.
        /// </summary>
        private float fuelAtLastLap = 100f;
        public float lastFuelDelta;

        /// <summary>
        /// Wears tyres and fuel by distance driven: delta = speed × dt / range, with tyre wear also
        /// scaled by temperature. Example: 50 m/s for 0.1 s on a 100 km range removes 0.00005. Both
        /// values stop at 0, and an empty tank retires the car.
        /// </summary>
        public void UpdateTyresAndFuel(float dt, float speed)
        {
            if (!FinishedRace && !IsSafetyCar)
            {
                float tyreDelta = speed * dt / TyreRangeMeters;

                float tempTyreWearScale = m_race.Rules.TyreWearAndGripAtTemperature(m_race.Weather.CurrentTemperature);
                tyreDelta *= tempTyreWearScale;
                m_tyreCondition = Mathf.Max(0f, m_tyreCondition - tyreDelta);

                float fuelDelta = speed * dt / FuelRangeMeters;
                lastFuelDelta = fuelDelta;
                m_fuel = Mathf.Max(0f, m_fuel - fuelDelta);

                if (!m_retired && Mathf.Approximately(m_fuel, 0f))
                {
                    RunOutOfFuel();
                }
            }
        }

        /// <summary>
        /// Per-lap random quality set by randomiseLapQuality; 1 when the rules turn consistency
        /// effects off.
        /// </summary>
        public float GeneralConsistency { get; private set; }
        /// <summary>
        /// Random 0..1 drawn with the lap quality. It lengthens the start grip ramp and decides the
        /// start penalty in IsOffTrackOrSkidding.
        /// </summary>
        public float BadStartFactor { get; private set; }
        public float CorneringConsistency { get; private set; }

        /// <summary>
        /// Prepares a qualifying run: full reset, Neutral style, the qualifying flag, random lap
        /// quality, then a flying lap from grid slot 1. Throws for the safety car.
        /// </summary>
        public void SetupQualifying()
        {
            if (IsSafetyCar)
            {
                throw new Exception("Trying to initialise safety car for qualifying");
            }

            resetState();
            DrivingStyle = EDrivingStyle.Neutral;
            IsQualifying = true;
            randomiseLapQuality();
            startFlyingLap();
        }

        /// <summary>
        /// Assigns qualifying results without driving. timeRanges holds (from, to) pairs for soft,
        /// hard and wet, interpolated by the car's stats score. For each, 75% of the time is fixed
        /// and 25% is divided by GeneralConsistency, which lengthens it when consistency is below
        /// 1. Example: 90 s with consistency 0.96 gives 67.5 + 22.5 / 0.96 ≈ 90.94 s. The soft time
        /// becomes the best time.
        /// </summary>
        public void FakeQualifyingResults(float[] timeRanges)
        {
            float loadoutStrength = m_stats.score();

            float softTime = Mathf.Lerp(timeRanges[0], timeRanges[1], loadoutStrength);
            float hardTime = Mathf.Lerp(timeRanges[2], timeRanges[3], loadoutStrength);
            float wetTime = Mathf.Lerp(timeRanges[4], timeRanges[5], loadoutStrength);

            randomiseLapQuality();

            float inverseConsistency = 1 / GeneralConsistency;

            softTime = softTime * 0.75f + softTime * 0.25f * inverseConsistency;
            hardTime = hardTime * 0.75f + hardTime * 0.25f * inverseConsistency;
            wetTime = wetTime * 0.75f + wetTime * 0.25f * inverseConsistency;

            BestQualifyingLapTime = softTime;
            Console.WriteLine("Car {0} (Loadout Strength {1}) qualified in {2}", CarIndex, loadoutStrength, BestQualifyingLapTime);
            m_qualifyingRuns.Add( new QualifyingRun( ETyreType.Soft, softTime ) );
            m_qualifyingRuns.Add( new QualifyingRun( ETyreType.Hard, hardTime ) );
            m_qualifyingRuns.Add( new QualifyingRun( ETyreType.Wet, wetTime ) );
        }

        /// <summary>
        /// Starts a qualifying lap at speed. It teleports to grid slot 1, rebuilds the passed spans
        /// and a window of the following main-loop spans at the car's current lateral position, and
        /// resets physics, which also clears the distances. It then sets 80 m/s along the heading.
        /// </summary>
        public void startFlyingLap()
        {
            //Find the span we're in and face along it.
            TeleportToStartingPosition(1);
            int span = m_layout.GetSpanFromPosition(m_position);
            // Passed spans wrap within the main loop: span 0 with 500 spans gives 499 and 498.
            m_passedLine.TrackSpan = (short)((span - 1 + m_layout.NumMainLoopSpans) % m_layout.NumMainLoopSpans);
            m_passedPassedTrackSpan = (short)((span - 2 + m_layout.NumMainLoopSpans) % m_layout.NumMainLoopSpans);

            float lineCoord = m_layout.GetLRCoordinateOnSpan(span % m_layout.NumMainLoopSpans, m_position);
            for (int i = 0; i < m_racingLine.Length; i++)
            {
                int currSpan = (span + i) % m_layout.NumMainLoopSpans;
                m_racingLine[i] = new RacingSpan
                {
                    Line = lineCoord,
                    TrackSpan = (short)currSpan,
                    MaxSpeed = GetMaxSpeedForCorner(m_layout.GetSpan(currSpan).Radius)
                };
            }

            resetPhysics();

            m_velocity = (Vector2)(80f * MathHelpers.Vector2dTo3d(Forward));
            m_momentum = m_velocity * m_mass;
        }

        /// <summary>
        /// Places the safety car in its pit box and fills the window from the box's first span.
        /// Indices past the end of the span list continue from the pit-lane end span: with 600
        /// spans and a start at 598, the fourth entry (601) becomes pit-lane end + 1.
        /// </summary>
        public void SetupSafety()
        {
            if ( !IsSafetyCar )
            {
                throw new Exception( "Trying to initialise non-safety car as safety" );
            }

            resetState();
            IsQualifying = false;
            TeleportToTeamPits();
            int span = m_layout.GetPointFirstSpan( MyPitStopPointIndex );
            m_passedLine.TrackSpan = (short)((span - 1 + m_layout.NumMainLoopSpans) % m_layout.NumMainLoopSpans);
            m_passedPassedTrackSpan = (short)((span - 2 + m_layout.NumMainLoopSpans) % m_layout.NumMainLoopSpans);

            for ( int i = 0; i < m_racingLine.Length; i++ )
            {
                var currSpan = span + i;

                if ( currSpan >= m_layout.NumSpans )
                {
                    currSpan = m_layout.GetPitLaneEndSpan() + (currSpan - m_layout.NumSpans);
                }

                m_racingLine[i] = new RacingSpan
                {
                    Line = m_layout.GetSpanRacingLine( currSpan ),
                    TrackSpan = (short)currSpan,
                    MaxSpeed = GetMaxSpeedForCorner( m_layout.GetSpan( currSpan ).Radius )
                };
            }
        }

        /// <summary>
        /// Prepares a race start: reset, random lap quality, any unused boost applied, the grid
        /// slot from the qualifying rank (CarIndex if never set), then the starting window.
        /// </summary>
        public void SetupRace()
        {
            if (IsSafetyCar)
            {
                throw new Exception("Trying to initialise safety car for race");
            }

            resetState();
            IsQualifying = false;

            randomiseLapQuality();

            if (Boost != null && Boost.Used == 0)
            {
                ApplyBoost();
            }

            if (m_qualifyingRank == 99)
            {
                Console.WriteLine("Starting position not set, defaulting to CarIndex");
                m_qualifyingRank = CarIndex;
            }

            m_raceRank = QualifyingRank;
            TeleportToStartingPosition(QualifyingRank);
            prepareStartingRacingLine();
        }

        /// <summary>
        /// Builds the starting window from the grid position. The passed spans wrap behind it, and
        /// every planned span keeps the car's current lateral position, so cars start in their grid
        /// lanes.
        /// </summary>
        private void prepareStartingRacingLine()
        {
            int span = m_layout.GetSpanFromPosition(m_position);
            m_passedLine.TrackSpan = (short)((span - 1 + m_layout.NumMainLoopSpans) % m_layout.NumMainLoopSpans);
            m_passedPassedTrackSpan = (short)((span - 2 + m_layout.NumMainLoopSpans) % m_layout.NumMainLoopSpans);

            float lineCoord = m_layout.GetLRCoordinateOnSpan(span % m_layout.NumMainLoopSpans, m_position);

            for (int i = 0; i < m_racingLine.Length; i++)
            {
                int spanIndex = (span + i) % m_layout.NumMainLoopSpans;
                m_racingLine[i] = new RacingSpan
                {
                    Line = lineCoord,
                    TrackSpan = (short)spanIndex,
                    MaxSpeed = GetMaxSpeedForCorner(m_layout.GetSpan(spanIndex).Radius)
                };
            }
        }

        /// <summary>
        /// Rolls for a breakdown once per sector. The per-lap survival chance is spread over the
        /// sectors: 0.97 per lap over 3 sectors gives about 0.9899 per sector, and three passes
        /// multiply back to 0.97. A failed roll schedules the breakdown 50 m ahead.
        /// </summary>
        private void checkForBreakdowns()
        {
            float sectorChanceOfFailurePerLap = 1.0f - GetChanceOfBreakdownPerLap();

            float sectorChanceOfFailurePerSector = Mathf.Pow(sectorChanceOfFailurePerLap, 1.0f / m_layout.NumSectors);

            var rnd = ServerRace.Rnd;

            if (rnd.NextDouble() > sectorChanceOfFailurePerSector)
            {
                m_carBreakdownDistance = TrackDistance + 50.0f; // fudge it by 50M to make sure this happens within this lap
                Console.WriteLine("Car {0} failed breakdown test (> {1}) on lap {4}, will fail this sector at TrackDistance {2}. Tyre condition {3}", CarIndex, sectorChanceOfFailurePerSector, m_carBreakdownDistance, TyreCondition, CurrentLap);
            }
        }

        /// <summary>
        /// Per-lap breakdown chance: interpolated between the bad-car and good-car rates by
        /// reliability, then scaled by tyre wear relative to the rules' threshold. With threshold
        /// 0.3, tyres at 0.3 or better give 0, tyres at 0.15 give half the rate, and tyres at 0
        /// give the full rate. With a threshold of 0 or less, the full rate applies only on fully
        /// worn tyres.
        /// </summary>
        public float GetChanceOfBreakdownPerLap()
        {
            float reliability = m_stats.ReliabilityScore();

            CarReliability relSettings = m_race.Rules.Reliability;

            float breakdownChance = Mathf.Lerp(relSettings.BadCarBreakdownChancePerLap, relSettings.GoodCarBreakdownChancePerLap, reliability);

            //Evaluate tyre threshold
            float tyreMult;
            if (relSettings.TyreBreakdownThreshold <= 0)
            {
                tyreMult = TyreCondition > 0 ? 1 : 0;
            }
            else
            {
                tyreMult = Mathf.Clamp01(TyreCondition / relSettings.TyreBreakdownThreshold);
            }

            return breakdownChance * (1f - tyreMult);
        }

        /// <summary>
        /// Resets everything for a new session. m_carBreakdownFactor is reset before
        /// updateStatsBasedOnEquippedCards reads it. assignPitStop must find a pit box or this
        /// throws. The racing line is then replaced by a fresh, empty window that SetupRace,
        /// SetupQualifying or SetupSafety fills.
        /// </summary>
        private void resetState()
        {
            m_lap = 0;
            m_lapTime = 0f;
            m_lastLapTime = 0f;
            m_sectorTimes.Clear();
            m_lap = 0;
            m_numPitStops = 0;
            PittingThisLap = false;
            // The safety car starts parked with a float.MaxValue stop time until UpdateAI releases
            // it.
            m_doingPitStop = IsSafetyCar ? float.MaxValue : 0f;
            m_health = m_race.Rules.DamageSetup.Health;
            m_tyreCondition = 1f;
            m_fuel = 1f;
            m_retired = false;
            m_inGarage = false;
            m_moveBackToPitsDelay = 0;
            m_stuckTime = 0;
            m_carBreakdownFactor = 1f;
            m_carBreakdownDistance = float.MaxValue;
            // The safety car starts in a state from which it does not break down on its own.
            m_breakdownState = IsSafetyCar ? EBreakdownState.CantBreakDown : EBreakdownState.WaitingToBreakDown;
            updateStatsBasedOnEquippedCards();
            m_slowDownForCar = null;
            m_carToOvertake = null;
            m_carToBlock = null;
            m_carToBlockTime = 0;
            m_velocity = Vector2.zero;
            m_momentum = Vector2.zero;
            m_yawVelocity = 0;
            m_yawMomentum = 0;
            m_physTime = 0.0f;
            GeneralConsistency = 1f;
            CorneringConsistency = 1f;

            //Erase friction values
            for (int i = 0; i < m_wheels.Length; ++i)
            {
                // Wheel surfaces are reset to dry until UpdateTransforms or SetQualifyingWetness
                // classifies them again.
                m_wheels[i].m_surface = WheelSurface.TrackDry;
            }

            assignPitStop();

            //Racing line is where we will be heading to next
            m_racingLine = new RacingSpan[kRacingLineSpansCount];
        }

        /// <summary>
        /// Draws one random u in 0..1 for the lap: GeneralConsistency = 1 − c(1 − u),
        /// CorneringConsistency = 1 − c + 2cu and BadStartFactor = u, where c is the driver's
        /// consistency range. Example: c 0.05 and u 0.2 give 0.96, 0.97 and 0.2. With the rules'
        /// consistency effects off, both consistencies stay 1 and BadStartFactor keeps its last
        /// value.
        /// </summary>
        private void randomiseLapQuality()
        {
            GeneralConsistency = 1f;
            CorneringConsistency = 1f;

            if (m_race.Rules.ConsistencyEffectsLapTimes)
            {
                double nextDouble = ServerRace.Rnd.NextDouble();
                GeneralConsistency += Mathf.Lerp(-m_driverFactors.LapTimeConsistency, 0f, (float)nextDouble);
                CorneringConsistency += Mathf.Lerp(-m_driverFactors.LapTimeConsistency, m_driverFactors.LapTimeConsistency, (float)nextDouble);
                BadStartFactor = (float)nextDouble;
            }
        }

        /// <summary>
        /// Places the car on its pit spot, facing along the pit point's direction, at the pit
        /// point's height.
        /// </summary>
        public void TeleportToTeamPits()
        {
            Vector3 fwd = m_layout.GetPointDir(MyPitStopPointIndex, true, false);
            Quaternion rot = Quaternion.LookRotation(fwd, Vector3.up);
            Vector3 pitSpotPos = m_layout.GetPitStopPosition( MyPitStopPoint );

            m_position = new Vector2(pitSpotPos.x, pitSpotPos.z);
            m_yaw = rot.eulerAngles.y * Mathf.Deg2Rad;

            TransformPosition = new Vector3(pitSpotPos.x, MyPitStopPoint.Position.y, pitSpotPos.z);
        }

        /// <summary>
        /// Same pit-box pose, but 7.29 m (1.5 car lengths) back along the pit direction, for a car
        /// waiting behind its stopped teammate.
        /// </summary>
        public void TeleportToTeamPitsWaiting()
        {
            Vector3 fwd = m_layout.GetPointDir( MyPitStopPointIndex, true, false ); // track point
            Quaternion rot = Quaternion.LookRotation( fwd, Vector3.up );
            Vector3 pitSpotPos = m_layout.GetPitStopPosition( MyPitStopPoint ); // pit position

            // get pit spot and push him back
            pitSpotPos -= fwd * 7.29f;

            m_position = new Vector2( pitSpotPos.x, pitSpotPos.z );
            m_yaw = rot.eulerAngles.y * Mathf.Deg2Rad;

            TransformPosition = new Vector3(pitSpotPos.x, MyPitStopPoint.Position.y, pitSpotPos.z);
        }

        /// <summary>
        /// Places the car on the grid slot for the given rank, with the heading taken from the
        /// slot's rotation.
        /// </summary>
        public void TeleportToStartingPosition(int rank)
        {
            Vector3 pos;
            Quaternion rot;
            m_layout.GetGridPositionAndRotation(rank, out pos, out rot);

            m_position = new Vector2(pos.x, pos.z);
            m_yaw = rot.eulerAngles.y * Mathf.Deg2Rad;
            TransformPosition = new Vector3(pos.x, pos.y, pos.z);
        }

        /// <summary>
        /// Ends qualifying and returns the car to the grid slot for its qualifying rank.
        /// </summary>
        public void StopQualify()
        {
            IsQualifying = false;
            TeleportToStartingPosition(QualifyingRank);
        }

        /// <summary>
        /// Parks the car in its pit box and marks it garaged, which stops collisions and forces a
        /// hard stop. An unfinished car's TrackDistance drops to 0; a finished car keeps its
        /// distance.
        /// </summary>
        public void MoveToGarage()
        {
            TeleportToTeamPits();
            m_inGarage = true;

            if (!FinishedRace)
            {
                TrackDistance = 0;
            }
        }

        /// <summary>
        /// Runs during a stop when 1 s remains. It fits the queued tyres and clears the queue,
        /// tells clients, restores tyres and health, repairs a breakdown permanently, applies boost
        /// and counts the stop.
        /// </summary>
        public void SetPitStopProfile()
        {
            if (m_nextPitTyres != ETyreType.None)
            {
                m_currentTyres = m_nextPitTyres;
                m_nextPitTyres = ETyreType.None;
            }

            m_race.rpcSetTyres(CarIndex, m_currentTyres);
            m_tyreCondition = 1f;
            m_health = m_race.Rules.DamageSetup.Health;

            if ( m_breakdownState == EBreakdownState.BrokenDown )
            {
                m_carBreakdownFactor = 1f;
                m_breakdownState = EBreakdownState.CantBreakDown;
            }

            ApplyBoost();

            m_numPitStops++;
        }

        /// <summary>
        /// Applies collision damage. Damage is ignored when IsFtue is set, in the pit lane and for
        /// the safety car, and is scaled by AttackModeDamageScale in the Attack style. A hit counts
        /// only when the cooldown is over, the damage reaches the rules' minimum and the contact
        /// point is ahead of the car's centre. A car whose health falls to 0 or below crashes.
        /// </summary>
        private void takeDamage(float damage, Vector2 worldPos)
        {
            if (m_race.IsFtue)
                return;

            if (InPitLane) return;
            if( IsSafetyCar ) return;

            if (m_currentDrivingStyle == EDrivingStyle.Attack)
                damage *= m_race.Rules.DamageSetup.AttackModeDamageScale;

            if (m_damageCooldown == 0 && damage >= m_race.Rules.DamageSetup.MinDamageThreshold
                && Vector2.Dot(worldPos - m_position, Forward) > 0)
            {
                m_health -= damage;
                m_damageCooldown = m_race.Rules.DamageSetup.CooldownDuration;
                if (m_health <= 0 && !m_retired)
                {
                    Crash();
                }
            }
        }

        /// <summary>
        /// Records the race time at a sector or lap line, tells clients (except in qualifying), and
        /// rolls for a breakdown while one is still possible.
        /// </summary>
        private void finishSector()
        {
            m_sectorTimes.Add(m_race.ElapsedRealTime);

            if (!IsQualifying)
            {
                m_race.rpcCarHasFinishedSector(m_carIndex, CurrentLap, CurrentSectorInLap, m_race.ElapsedRealTime);
            }

            if ( m_breakdownState == EBreakdownState.WaitingToBreakDown )
            {
                checkForBreakdowns();
            }
        }

        /// <summary>
        /// Test hooks that set the fuel and tyre fractions directly, without clamping.
        /// </summary>
        public void ForceFuel( float fuel )
        {
            m_fuel = fuel;
        }

        public void ForceTyres( float condition )
        {
            m_tyreCondition = condition;
        }

        /// <summary>
        /// Breaks the car down at once, regardless of the scheduled distance.
        /// </summary>
        public void ForceBreakdown()
        {
            breakdown();
        }

        /// <summary>
        /// Retires the car as crashed the first time it is called; later calls do nothing. The car
        /// then coasts and is removed after the rules' delay.
        /// </summary>
        public void Crash()
        {
            if ( !m_retired )
            {
                m_retired = true;
                Crashed = true;
                m_retiredRemoveDelay = m_race.Rules.TimeToRemoveRetiredCar;
                m_race.RpcCarBrokenDown(this, DriverIndex);
            }
        }

        /// <summary>
        /// Marks a breakdown and degrades component stats through m_carBreakdownFactor; a retired
        /// car is left unchanged. Clients are told through RpcComponentBrokenDown.
        /// </summary>
        private void breakdown()
        {
            if ( m_retired )
            {
                // don't breakdown if we crashed or ran out of fuel
                return;
            }

            m_breakdownState = EBreakdownState.BrokenDown;
            m_carBreakdownFactor = m_race.Rules.Reliability.DegradationFactor;

            m_race.RpcComponentBrokenDown( this, 0 );
        }

        /// <summary>
        /// Retires the car with an empty tank the first time it is called; Crashed stays false.
        /// </summary>
        public void RunOutOfFuel()
        {
            if (!m_retired)
            {
                m_retired = true;
                m_retiredRemoveDelay = m_race.Rules.TimeToRemoveRetiredCar;
                m_race.RpcCarOutOfFuel(this, DriverIndex);
            }
        }

        public bool IsSafetyCar { get { return Type == ECarType.SafetyCar; } }
        public bool IsAI { get { return Type == ECarType.AI || Type == ECarType.AIBot; } }
        /// <summary>
        /// Compares TeamIndex only, so a car also matches itself.
        /// </summary>
        public bool IsOnSameTeam(ServerCar other) { return TeamIndex == other.TeamIndex; }

        public void DebugSetLap(int lap)
        {
            m_lap = lap;
        }

        public void DebugSetTrackDistance(float distance)
        {
            TrackDistance = distance;
        }

        public override string ToString()
        {
            return string.Format("[{0}] {1} Car {2}", CarIndex, Team, DriverIndex);
        }

        /// <summary>
        /// Sets and records the qualifying tyres and tells clients. The choice also becomes the
        /// best-lap tyres that CopyProfile reads.
        /// </summary>
        public void SetQualifyingTyres(ETyreType tyreType)
        {
            m_currentTyres = tyreType;
            m_bestLapTyres = tyreType;
            m_race.rpcSetTyres(CarIndex, m_currentTyres);
        }

        /// <summary>
        /// Uses a boost for player cars outside qualifying; TryUse decides whether one is
        /// available.
        /// </summary>
        protected void ApplyBoost()
        {
            if (Boost == null) return;

            if (!IsQualifying )
            {
                if ( Type == ECarType.Player )
                {
                    if ( Boost.TryUse() )
                    {
                        Console.WriteLine( "Team {0} car {1} used boost {2}. Used: {3}/{4}", TeamIndex, CarIndex, Boost.Guid, Boost.Used, Boost.Owned );
                    }
                }
            }
        }

        /// <summary>
        /// Re-plans the window from the current next span through getNextSpan, following
        /// PittingThisLap, at the car's current lateral position. The span is advanced before it is
        /// stored, so the first entry is the span after NextSpan.
        /// </summary>
        protected void RebuildRacingLine()
        {
            int nextSpan = NextSpan;
            float lineCoord = m_layout.GetLRCoordinateOnSpan(nextSpan, m_position);
            for (int i = 0; i < m_racingLine.Length; ++i)
            {
                nextSpan = m_layout.getNextSpan(nextSpan, PittingThisLap);
                float maxSpeed = GetMaxSpeedForCorner(m_layout.GetSpan(nextSpan).Radius);
                m_racingLine[i] = new RacingSpan
                {
                    Line = lineCoord,
                    TrackSpan = (short)nextSpan,
                    MaxSpeed = maxSpeed
                };
            }
        }

        /// <summary>
        /// Binds the car to a race and its stats, registers it to obtain CarIndex, then sets up the
        /// wheels and physics. The Setup methods, which call resetState, need the race bound here
        /// first.
        /// </summary>
        public void Init(ServerRace race, int driverIndex, CarStats stats)
        {
            m_race = race;
            DriverIndex = driverIndex;
            m_stats = stats;

            m_carIndex = m_race.Cars.RegisterCar(this);

            setupWheels();
            resetPhysics();
        }

        private void resetPhysics()
        {
            m_mass = 700f;
            m_inertia = (m_mass / 12f) * (kCarWidth * kCarWidth + kCarLength * kCarLength);

            m_invMass = 1 / m_mass;
            m_invInertia = 1 / m_inertia;

            // state
            m_velocity = Vector2.zero;
            m_momentum = Vector2.zero;
            m_acceleration = Vector2.zero;
            m_yawAcceleration = 0.0f;
            m_yawMomentum = 0.0f;
            m_yawVelocity = 0.0f;

            // control
            m_steering = 0f;
            m_physTime = 0f;
            NumTicks = 0;

            // distance
            TrackDistance = 0;
            LapDistance = 0;
            TrackSpeed = 0;
        }

        private void setupWheels()
        {
            m_wheels[0].m_front = true;
            m_wheels[1].m_front = true;
            float heightFactor = IsSafetyCar ? safetyCarWheelHeight : carWheelHeight;

            //Front Right
            m_wheels[0].m_bindPos = new Vector3(kCarHalfWidth, heightFactor, 0.6f * kCarHalfLength);
            //Front Left
            m_wheels[1].m_bindPos = new Vector3(-kCarHalfWidth, heightFactor, 0.6f * kCarHalfLength);

            //Rear Right
            m_wheels[2].m_bindPos = new Vector3(kCarHalfWidth, heightFactor, -0.84f * kCarHalfLength);
            //Rear Left
            m_wheels[3].m_bindPos = new Vector3(-kCarHalfWidth, heightFactor, -0.84f * kCarHalfLength);

            for (int i = 0; i < 4; ++i)
            {
                m_wheels[i].m_radius = 0.35f;
            }
        }

        public void Update(float dt)
        {
            if (m_moveBackToPitsDelay > 0)
            {
                m_moveBackToPitsDelay -= dt;
                if (m_moveBackToPitsDelay <= 0)
                {
                    m_moveBackToPitsDelay = 0;
                    TeleportToTeamPits();
                }
            }
        }
    }
}

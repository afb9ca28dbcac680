/*
 * Shared race vocabulary: teams; tuning structs for aerodynamics, speed bands and damage; tyre and
 * message ids; networking and race-event interfaces; and ids for driving style, race phases,
 * feedback and commentary. Several enums and interfaces after the namespace block sit in the
 * global namespace. Most enum members take implicit sequential values, so inserting a member
 * renumbers those after it, which matters wherever a value is stored or exchanged as a number.
 */
namespace QuaroLia
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Zalnovia.Core.UDP;
    using QuaroLia.Messages;

    /// <summary>
    /// Player and Rival come before the named teams, and Safety after them.
    /// </summary>
    public enum Team
    {
        Player,
        Rival,

        Mercedes,
        Ferrari,
        Redbull,
        Forceindia,
        Williams,
        Renault,
        Tororosso,
        Haas,
        Mclaren,
        Sauber,

        Safety,
    }

 

    /// <summary>
    /// One tuning value for each kind of track section, from tight corners to long straights.
    /// </summary>
    [Serializable]
    public struct AerodynamicsValue
    {
        public float TightCorners;
        public float Corners;
        public float Neutral;
        public float Straights;
        public float LongStraights;
    }

    /// <summary>
    /// One value for each speed from 100 to 400 kph.
    /// </summary>
    [Serializable]
    public struct KphValue
    {
        public float Kph_100;
        public float Kph_200;
        public float Kph_300;
        public float Kph_400;
    }



    /// <summary>
    /// Per-car damage tuning: health, plus threshold, cooldown and scale values for impacts and
    /// attack mode.
    /// </summary>
    [Serializable]
    public struct CarDamage
    {
        public float Health;
        public float MinDamageThreshold;
        public float CooldownDuration;
        public float ImpactDamageScale;
        public float AttackModeDamageScale;
    }

    /// <summary>
    /// None is 0, the default; Weather's tyre choice returns only Soft, Hard or Wet.
    /// </summary>
    public enum ETyreType : byte
    {
        None,
        Soft,
        Hard,
        Wet,
    }

    /// <summary>
    /// Ids run from 0 in declaration order, so client and server must share this exact list.
    /// </summary>
    public enum F1MessageTypes
    {
        // Pre-race stuff.
        QualifyingPlayerLoaded = 0,
        QualifyingSendOut,
        QualifyingPlayerReadyUp,
        SetPitState,
        SetDrivingStyle,
        SetBoost,
        SetStartingTyres,
        QualifyingResults,
        QualifyingFinishCountdown,
        OtherPlayerReadyUp,
        RaceReady,

        RaceCountdown,
        RaceStarted,
        RaceFinished,

        // During-race
        ServerTick,
        CarHasFinishedLap,
        TyresChangeStart,
        TyresChanged,
        DrivingStyleChanged,
        CarRemoved,
        CarOutOfFuel,
        CarBrokenDown,

        CarHasFinishedSector,
        ScheduleWeatherChange,
        ComponentBrokenDown,
        RaceModeSync,
        QualifyingPlayerFinishedAnim,
        ForfeitRace,

        PlayerSwappedForBot,

        Redirect,

        DebugMakeThisFinalLap,
        DebugEndMatch,
        DebugCarBreakdown,

        AckMessage
    }

    public interface INetworkingClient
    {
        void SetClient(IClientNetworkReceiver receiver);
        void SendMessageToServer(UDPMessageBase msg);
        void Update();

        void Start();
        void Stop();
        SessionInfo GetSessionInfo();
    }

    public interface INetworkingServer
    {
        void SendMessageToClient(UDPMessageBase msg, byte playerId);
        void SendMessageToClients(UDPMessageBase msg);
        MessageHandle[] SendMessageToClientsWithHandle(UDPMessageBase msg);
        void SendMessageToOtherClients(ushort playerId, UDPMessageBase msg);
        IList<ISessionMessageHandler> GetSessions();
        IList<SessionInfo.SessionConnectionState> GetConnectionState();
        void Update();
    }

    /// <summary>
    /// The hooks are settable delegate properties, so plain assignment replaces any earlier handler
    /// while += adds one. OnFeedbackTriggered returns a bool to its caller.
    /// </summary>
    public interface IRaceSubscribableEvents<T> where T : ICar
    {
        Action<CarTickUpdate[]> OnServerTick { get; set; }
        Action<CarFinishedLap> OnCarHasFinishedLap { get; set; }
        Action<int> OnCarHasFinishedRace { get; set; }
        Action<T, int> OnCarHasRetired { get; set; }
        Action<T> OnCarRemovedFromTrack { get; set; }
        Action<int, float> OnCarHasFinishedSector { get; set; }
        Action OnRankingsUpdated { get; set; }
        Action<WeatherType> OnWeatherChanged { get; set; }
        Action<ECommentId, string[]> OnCommentaryTriggered { get; set; }
        Func<EFeedbackId, int, bool> OnFeedbackTriggered { get; set; }
        Action OnQualifyingStarted { get; set; }
        Action<int> OnPlayerFinishedQualifying { get; set; }
        Action OnQualifyingFinished { get; set; }
        Action<RaceReady> OnRaceReady { get; set; }
        Action OnRaceStarted { get; set; }
        Action OnRaceFinished { get; set; }
        Action<int> OnPlayerReadyToStartQualifying { get; set; }
        Action<QualifyingFinishCountdown> OnQualifyFinishCountdown { get; set; }
        Action<int> OnRaceCountdown { get; set; }
    }

    /// <summary>
    /// None is 0, the default for an unset style.
    /// </summary>
    public enum EDrivingStyle : byte
    {
        None = 0,
        Conserve,
        Neutral,
        Attack
    }

    /// <summary>
    /// None is -1, so default(RaceMode) is Matchmaking, not None.
    /// </summary>
    public enum RaceMode
    {
        None = -1,
        Matchmaking,
        Qualifying,
        QualifyingEndCountdown,
        RaceCountdown,
        Race,
        Finished,
        WaitingForConnection
    }

    public enum EFeedbackId : byte
    {
        LowFuel =0,
        RainWarning,
        TooMuchFuel,
        SafetyCarOut,
        LowTyres,
        Breakdown,
        YouFinishThisRaceInPole
    }

    public enum EFeedbackActionId : byte
    {
        SlowDown = 0,
        SpeedUp,
        PitStop,
        PitStopWet,
    }

    /// <summary>
    /// RaceStart is 0. The group comments do not affect numbering, so SafetyCarOut takes the value
    /// after FallBehind.
    /// </summary>
    public enum ECommentId : byte
    {
        // Weather
        RaceStart,
        Weather_FirstLap_Sunny,
        Weather_FirstLap_RainPredicted,
        Weather_FirstLap_Raining,
        Weather_RainHoldingOff,
        AboutToRain,

        // Laps
        FirstLapOver,
        TwoLapsToGo,
        FinalLap,
        NewBestLap,

        // Pitstops
        PitStop,
        PitStopWithTyreChange,

        // Feedback
        Overtake,
        SafetyCarIn,
        TookDamage,
        CrashedOut,
        OutOfFuel,
        LapStarts,

        // Sectors
        NewSectorRecord,
        AttemptingBlock,
        AttemptingOvertake,

        // End of lap comments
        PlayerTakesLead,
        OpponentTakesLead,
        OvertakeMultiple,
        FallBehind,

        // Extra stuff
        SafetyCarOut
    }

    /// <summary>
    /// Governs whether a feedback message can show again: always, only after dismissal or
    /// confirmation, or never.
    /// </summary>
    public enum EFeedbackReappearanceType : byte
    {
        Always,
        OnlyIfDismissed,
        OnlyIfConfirmed,
        Never,
    }

    public enum ETeamOrders : byte
    {
        Race,
        AllowPast,
    }
}

/// <summary>
/// Declared outside the QuaroLia namespace, so these types are global.
/// </summary>
public enum Rarity
{
    Starter,
    Common,
    Rare,
    Epic
}

public enum RaceResult
{
    PlayerWon,
    RivalWon,
    Draw
}

public enum CarComponentType
{
    GEARBOX,
    BRAKES,
    ENGINE,
    SUSPENSION,
    FRONTWING,
    REARWING
}

/// <summary>
/// The using directives sit inside the namespace block, so here UDPMessageBase needs its fully
/// qualified name.
/// </summary>
public interface IClientNetworkReceiver
{
    int PlayerTeamIndex { get; }
    void HandleNetworkMessage(Zalnovia.Core.UDP.UDPMessageBase request);
}

public interface IServerNetworkingReceiver
{
    void HandleNetworkMessage(Zalnovia.Core.UDP.UDPMessageBase request);
    byte GetId();
}

/// <summary>
/// After None, members follow rising weather severity, matching the factor bands in Weather. None
/// is never produced from a factor.
/// </summary>
public enum WeatherType : byte
{
    None,
    Sunny,
    PartlyCloudy,
    Cloudy,
    LightRain,
    HeavyRain
}

/// <summary>
/// Divisions run from Beginner at 0 up to Legend.
/// </summary>
public enum Division
{
    Beginner,
    ProspectI,
    ProspectII,
    ProspectIII,
    ChallengerI,
    ChallengerII,
    ChallengerIII,
    ExpertI,
    ExpertII,
    ExpertIII,
    Champion,
    SuperChampion,
    Legend,
}

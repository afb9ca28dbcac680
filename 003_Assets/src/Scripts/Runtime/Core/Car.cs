/*
 * Defines car kinds and ICar, the view of one race car that race code reads: identity and team,
 * ranks, lap and qualifying times, tyres, fuel, motion and state flags. Only RaceRank,
 * QualifyingRank, CurrentTyres and NextPitTyres are settable through the interface, so code
 * holding only an ICar can change nothing else.
 */
namespace QuaroLia
{
    using System;
    using UnityEngineNetStandard;
    using QuaroLia.Messages;
    using Newtonsoft.Json;
    using Zalnovia.Core.UDP;

    public enum ECarType : byte
    {
        /// <summary>
        /// None is 0, the default for an unset car type.
        /// </summary>
        None = 0,
        Player,
        AIBot,
        AI,
        SafetyCar,
    }

    /// <summary>
    /// IRaceSubscribableEvents constrains its car type to this interface.
    /// </summary>
    public interface ICar
    {
        int CarIndex { get; }
        int DriverIndex { get; }

        int RaceRank { get; set; }

        int Score { get; }

        int QualifyingRank { get; set; }
        int CurrentLap { get; }
        int NumQualifyingRuns { get; }
        int NumPitStops { get; }
        HVector2 Velocity { get; }
        Team Team { get; }
        int TeamIndex { get; }

        ETyreType CurrentTyres { get; set; }
        /// <summary>
        /// The tyre type to fit at the next pit stop, kept separate from CurrentTyres.
        /// </summary>
        ETyreType NextPitTyres { get; set; }
        EDrivingStyle DrivingStyle { get; }
        int CurrentSectorInLap { get; }
        float TrackDistance { get;  }
        float LastLapTime { get;  }
        float BestLapTime { get; }
        float BestQualifyingLapTime { get; }
        bool PittingThisLap { get;  }
        bool InPitLane { get;  }
        bool DidQualify { get; }
        string DriverGUID { get;  }
        ECarType Type { get; }
        float TyreCondition { get;  }
        float Fuel { get;  }
        float LapProgress { get;  }
        float Speed { get;  }
        float Steering { get;  }
        float Aero { get;  }
        float Gearing { get; }
        bool IsQualifying { get;  }
        bool FinishedRace { get;  }
        QualifyingRun GetQualifyingRun(int i);
        bool Retired { get;  }
        bool RemovedFromTrack { get; }
        bool Crashed { get; }

        bool IsBrokenDown { get; }
        bool IsBraking { get; }

        BoostRaceData Boost { get; }
        bool IsSafetyCar { get; }
    }
}

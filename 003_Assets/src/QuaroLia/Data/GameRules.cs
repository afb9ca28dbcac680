using System;

namespace QuaroLia
{
    [Serializable]
    public class CarReliability
    {
        public float BadCarBreakdownChancePerLap;
        public float GoodCarBreakdownChancePerLap;
        public float TyreBreakdownThreshold;
        public float DegradationFactor = 1f;
    }

    [Serializable]
    public class GameRules
    {
        public float TimeWarp = 1f;
        public float QualifyingTimeWarp = 1f;
        public float RaceStartCountdown;
        public float QualificationEndCountdown;
        public float TimeAtEndOfRace;
        public float MaxPitStopTime;
        public float SlowMoFinishInterval;

        public bool FakeQualifyingResults;
        public bool ConsistencyEffectsLapTimes;
        public int QualifyingLapsSoft;
        public int QualifyingLapsHard;
        public int QualifyingLapsWet;

        public float ColdTyreTemperature;
        public float HotTyreTemperature;
        public float ColdTyreWearAndGrip = 1f;
        public float HotTyreWearAndGrip = 1f;
        public float FakeHotLapMultiplier = 1f;
        public float FakeSoftWetLapMultiplier = 1f;
        public float FakeHardWetMultiplier = 1f;
        public float FakeWetWetMultiplier = 1f;

        public float SunnyWetnessRate;
        public float PartlyCloudyWetnessRate;
        public float CloudyWetnessRate;
        public float LightRainWetnessRate;
        public float HeavyRainWetnessRate;

        public float DefaultBrakingThreshold;
        public float AllowInefficientRoutesBelowThisSpeed;
        public float TimeToCrashStuckCar;
        public float TimeToRemoveRetiredCar;

        public int[] ScoreForRank = new int[0];

        public float FuelRangeMeters;
        public TyreValue TyreFuelUseScale;
        public DrivingStyleValue DrivingStyleFuelUseScale;
        public TyreValue TyreRangeMeters;
        public DrivingStyleValue DrivingStyleTyreWearScale;

        public MappedValue DriverLapTimeConsistencyRange;
        public MappedValue DriverSmoothnessScale;
        public MappedValue DriverOvertakingSpeedDelta;
        public MappedValue DriverBlockingAggressiveness;
        public MappedValue DriverFuelUseScale;
        public MappedValue DriverTyreWearScale;
        public MappedValue DriverWetnessGripScale;
        public MappedValue ComponentPowerTopSpeed;
        public MappedValue ComponentPowerAcceleration;
        public MappedValue ComponentAeroNarrowCornersSpeed;
        public MappedValue ComponentAeroWideCornersSpeed;
        public MappedValue ComponentGripBraking;
        public MappedValue ComponentGripGrip;

        public AerodynamicsValue Downforce;
        public AerodynamicsValue Drag;
        public KphValue Braking;
        public KphValue GearingAccel;
        public KphValue GearingSpeed;
        public DrivingStyleValue DrivingStylePowerScale;
        public DrivingStyleValue DrivingStyleGripScale;
        public DrivingStyleValue DrivingStyleOvertakeDistance;
        public TyreValue TyreFrictionTrackDry;
        public TyreValue TyreFrictionTrackDamp;
        public TyreValue TyreFrictionTrackWet;
        public TyreValue TyreFrictionGravel;
        public TyreValue TyreFrictionGrass;
        public TyreValue WornTyreFrictionScale;
        public CarDamage DamageSetup;
        public CarReliability Reliability = new CarReliability();

        public int GetScoreForRank(int rank)
        {
            return rank >= 1 && rank <= ScoreForRank.Length ? ScoreForRank[rank - 1] : 0;
        }

        // Tyres grip and wear more the hotter the track, between the cold and hot tyre temperatures.
        public float TyreWearAndGripAtTemperature(float celsius)
        {
            float t = UnityEngineNetStandard.HMathf.InverseLerp(ColdTyreTemperature, HotTyreTemperature, celsius);
            return UnityEngineNetStandard.HMathf.Lerp(ColdTyreWearAndGrip, HotTyreWearAndGrip, t);
        }

        public float GetFuelRangeMeters(ETyreType tyres, EDrivingStyle drivingStyle, float driverScale, float boostScale)
        {
            float tyreScale = tyres == ETyreType.None ? 1f : TyreFuelUseScale.GetValueForTyreType(tyres);
            return FuelRangeMeters * driverScale * boostScale / (tyreScale * DrivingStyleFuelUseScale.GetValueForDrivingStyle(drivingStyle));
        }

        public float GetTyreRangeMeters(ETyreType tyres, EDrivingStyle drivingStyle, float driverScale, float boostScale)
        {
            return TyreRangeMeters.GetValueForTyreType(tyres) * driverScale * boostScale / DrivingStyleTyreWearScale.GetValueForDrivingStyle(drivingStyle);
        }
    }
}

/*
 * Holds a car's two driver stat blocks and six component stat blocks and reduces them to scores.
 * Component Power, Aero and Grip are summed across the six parts. Those sums are either scaled by
 * 0.01 per point and clamped to 0..1, or normalised between the sums of the minimum and maximum
 * loadouts (6 and 90). ModifyStat is the shared rule that scales and clamps each individual stat,
 * and the ModifyStats methods of both stat structs use it.
 */
using System;

namespace QuaroLia
{
    public struct CarStats
    {
        /// <summary>
        /// Identifies the drivers built by MinLoadout and MaxLoadout respectively.
        /// </summary>
        public const string kMinDriverGUID = "eeeeeeee-eeee-eeee-eeee-eeeeeeeeeeee";
        public const string kMaxDriverGUID = "ffffffff-ffff-ffff-ffff-ffffffffffff";
        public DriverStats m_driver1;
        public DriverStats m_driver2;
        public ComponentStats m_frontWing;
        public ComponentStats m_rearWing;
        public ComponentStats m_suspension;
        public ComponentStats m_engine;
        public ComponentStats m_gearbox;
        public ComponentStats m_brakes;

        /// <summary>
        /// The stat blocks are structs, so ModifyStats changes these fields in place; calling this
        /// on a copy of CarStats leaves the original untouched.
        /// </summary>
        public void ApplyDriversModifier(float modifier)
        {
            m_driver1.ModifyStats(modifier);
            m_driver2.ModifyStats(modifier);
        }
        public void ApplyComponentsModifier(float modifier)
        {
            m_frontWing.ModifyStats(modifier);
            m_rearWing.ModifyStats(modifier);
            m_suspension.ModifyStats(modifier);
            m_engine.ModifyStats(modifier);
            m_gearbox.ModifyStats(modifier);
            m_brakes.ModifyStats(modifier);
        }
        /// <summary>
        /// Each of these passes the six component values to ScaleAndSum in the same part order.
        /// </summary>
        public float Power(float scale) { return ScaleAndSum(scale, m_frontWing.Power, m_rearWing.Power, m_suspension.Power, m_brakes.Power, m_engine.Power, m_gearbox.Power); }

        public float Aero(float scale) { return ScaleAndSum(scale, m_frontWing.Aero, m_rearWing.Aero, m_suspension.Aero, m_brakes.Aero, m_engine.Aero, m_gearbox.Aero); }

        public float Grip(float scale) { return ScaleAndSum(scale, m_frontWing.Grip, m_rearWing.Grip, m_suspension.Grip, m_brakes.Grip, m_engine.Grip, m_gearbox.Grip); }

        /// <summary>
        /// A plain sum with no clamping; MaxLoadout gives 6 × 0.5 = 3.
        /// </summary>
        public float PitStopTime()
        {
            return m_frontWing.PitStopTime + m_rearWing.PitStopTime + m_suspension.PitStopTime + m_brakes.PitStopTime + m_engine.PitStopTime + m_gearbox.PitStopTime;
        }

        /// <summary>
        /// Only the first six values are used, each worth 0.01 × scale; e.g. six stats of 15 at
        /// scale 1 give 0.9, and the result is clamped to 0..1.
        /// </summary>
        float ScaleAndSum(float scale, params int[] values) {
            float score = values[0] * 0.01f * scale + values[1] * 0.01f * scale + values[2] * 0.01f * scale + values[3] * 0.01f * scale + values[4] * 0.01f * scale + values[5] * 0.01f * scale;
            return Math.Max(Math.Min(score, 1f), 0f);
        }

        public float TotalReliability()
        {
            int reliability = m_frontWing.Reliability + m_rearWing.Reliability + m_suspension.Reliability + m_brakes.Reliability + m_engine.Reliability + m_gearbox.Reliability;
            // MaxLoadout sums to 90, giving 0.9.
            return (float)reliability * 0.01f;
        }

        public float ReliabilityScore()
        {
            int reliability = m_frontWing.Reliability + m_rearWing.Reliability + m_suspension.Reliability + m_brakes.Reliability + m_engine.Reliability + m_gearbox.Reliability;
            // 6 and 90 are the reliability sums of MinLoadout and MaxLoadout; a sum of 48 maps to
            // (48 - 6) / 84 = 0.5.
            int max = 15 * 6;
            int min = 6;
            return UnityEngineNetStandard.HMathf.InverseLerp(min, max, reliability);
        }

        public static int ModifyStat(int stat, float modifier)
        {
            // Math.Round uses banker's rounding, so 10 × 1.25 = 12.5 becomes 12. The clamp to
            // 0..100 lets component stats exceed the 15 used by MaxLoadout.
            stat = (int)Math.Round((stat * modifier));
            stat = Math.Max(Math.Min(stat, 100), 0);
            return stat;
        }

        /// <summary>
        /// Every slot receives a copy of the same struct values: drivers at 10 per stat, and
        /// components at 1 with PitStopTime 1.
        /// </summary>
        public static CarStats MinLoadout()
        {
            CarStats stats = new CarStats();
            DriverStats driver = new DriverStats()
            {
                Blocking = 10,
                Overtaking = 10,
                Smoothness = 10,
                TyreUse = 10,
                FuelUse = 10,
                WetnessAbility = 10,
                GUID = kMinDriverGUID,
            };
            stats.m_driver1 = driver;
            stats.m_driver2 = driver;

            ComponentStats compStats = new ComponentStats()
            {
                Aero = 1,
                Grip = 1,
                Power = 1,
                Reliability = 1,
                PitStopTime = 1,
            };
            stats.m_brakes = compStats;
            stats.m_frontWing = compStats;
            stats.m_rearWing = compStats;
            stats.m_suspension = compStats;
            stats.m_engine = compStats;
            stats.m_gearbox = compStats;

            return stats;
        }

        /// <summary>
        /// Components top out at 15 per stat here, with PitStopTime 0.5, while drivers use 100.
        /// </summary>
        public static CarStats MaxLoadout()
        {
            CarStats stats = new CarStats();
            DriverStats driver = new DriverStats()
            {
                Blocking = 100,
                Overtaking = 100,
                Smoothness = 100,
                TyreUse = 100,
                FuelUse = 100,
                WetnessAbility = 100,
                GUID = kMaxDriverGUID
            };
            stats.m_driver1 = driver;
            stats.m_driver2 = driver;

            ComponentStats compStats = new ComponentStats()
            {
                Aero = 15,
                Grip = 15,
                Power = 15,
                Reliability = 15,
                PitStopTime = 0.5f,
            };
            stats.m_brakes = compStats;
            stats.m_frontWing = compStats;
            stats.m_rearWing = compStats;
            stats.m_suspension = compStats;
            stats.m_engine = compStats;
            stats.m_gearbox = compStats;


            return stats;
        }

        /// <summary>
        /// Adds both drivers and all six components; MaxLoadout gives 1200 + 360 = 1560.
        /// </summary>
        public int GetPowerLevel()
        {
            return GetDriversPowerLevel() + GetCarPowerLevel();
        }

        /// <summary>
        /// Component PowerLevel adds Power, Aero, Grip and Reliability, but not PitStopTime.
        /// </summary>
        public int GetCarPowerLevel()
        {
            return m_frontWing.PowerLevel + m_rearWing.PowerLevel + m_suspension.PowerLevel + m_engine.PowerLevel + m_gearbox.PowerLevel + m_brakes.PowerLevel;
        }

        public int GetDriversPowerLevel()
        {
            return GetDriver1PowerLevel() + GetDriver2PowerLevel();
        }

        public int GetDriver1PowerLevel()
        {
            return m_driver1.PowerLevel;
        }
        public int GetDriver2PowerLevel()
        {
            return m_driver2.PowerLevel;
        }

        /// <summary>
        /// Averages the normalised Power, Aero and Grip sums; MinLoadout's sums of 6 give 0 and
        /// MaxLoadout's sums of 90 give 1 for each term.
        /// </summary>
        public float score()
        {
            int power = m_brakes.Power + m_frontWing.Power + m_rearWing.Power + m_suspension.Power + m_engine.Power + m_gearbox.Power;
            int aero = m_brakes.Aero + m_frontWing.Aero + m_rearWing.Aero + m_suspension.Aero + m_engine.Aero + m_gearbox.Aero;
            int grip = m_brakes.Grip + m_frontWing.Grip + m_rearWing.Grip + m_suspension.Grip + m_engine.Grip + m_gearbox.Grip;

            int max = 15 * 6;
            int min = 6;

            float powerLerped = UnityEngineNetStandard.HMathf.InverseLerp(min, max, power);
            float aeroLerped = UnityEngineNetStandard.HMathf.InverseLerp(min, max, aero);
            float gripLerped = UnityEngineNetStandard.HMathf.InverseLerp(min, max, grip);

            return (powerLerped + aeroLerped + gripLerped) / 3f;
        }
    }


    public struct ComponentStats
    {
        public int Power;
        public int Aero;
        public int Grip;
        public int Reliability;
        public float PitStopTime;

        /// <summary>
        /// PitStopTime is left unscaled.
        /// </summary>
        public void ModifyStats(float modifier)
        {
            Power = CarStats.ModifyStat(Power, modifier);
            Aero = CarStats.ModifyStat(Aero, modifier);
            Grip = CarStats.ModifyStat(Grip, modifier);
            Reliability = CarStats.ModifyStat(Reliability, modifier);
        }

        /// <summary>
        /// MaxLoadout gives 60 per component and 360 for the car.
        /// </summary>
        public int PowerLevel
        {
            get
            {
                return Power + Aero + Grip + Reliability;
            }
        }
    }

    public struct DriverStats
    {
        public string GUID;

        public int Overtaking;
        public int Blocking;
        public int Smoothness;
        public int FuelUse;
        public int TyreUse;
        public int WetnessAbility;

        /// <summary>
        /// GUID is left unchanged.
        /// </summary>
        public void ModifyStats(float modifier)
        {
            Overtaking = CarStats.ModifyStat(Overtaking, modifier);
            Blocking = CarStats.ModifyStat(Blocking, modifier);
            Smoothness = CarStats.ModifyStat(Smoothness, modifier);
            FuelUse = CarStats.ModifyStat(FuelUse, modifier);
            TyreUse = CarStats.ModifyStat(TyreUse, modifier);
            WetnessAbility = CarStats.ModifyStat(WetnessAbility, modifier);
        }

        /// <summary>
        /// Sum of the six driver stats, so 60 for a MinLoadout driver and 600 for a MaxLoadout
        /// driver.
        /// </summary>
        public int PowerLevel
        {
            get
            {
                return Overtaking + Blocking + Smoothness + FuelUse + TyreUse + WetnessAbility;

            }
        }
    }
}

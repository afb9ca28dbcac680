/*
 * Simulates weather as a looping schedule of 50 random factors between MinWeatherFactor and
 * MaxWeatherFactor, each held for a randomly varied period. Init must run first, because it
 * creates the schedule that Advance and every factor lookup index into. Advance steps time and
 * slots forward and blends the current factor, and temperature and weather type follow from that
 * factor. UpdateWetness separately drives a 0..1 track wetness, and the tyre helpers work from the
 * time until rain.
 */
namespace QuaroLia
{
    using System;
    using UnityEngineNetStandard;
    using Newtonsoft.Json;

    /// <summary>
    /// JSON serialisation is opt-in, so only members marked [JsonProperty] are written. That
    /// includes the private runtime state, so a saved instance keeps its place in the schedule.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class Weather
    {
        [Header("Weather")]

        [JsonProperty]
        public float MinWeatherFactor;
        [JsonProperty]
        public float MaxWeatherFactor = k_maxWeather;
        /// <summary>
        /// Mean length of one weather slot, in the same time units as the dt passed to Advance.
        /// Each slot's actual length is drawn from Frequency plus or minus FrequencyVariation.
        /// </summary>
        [JsonProperty]
        public float Frequency = 60;
        [JsonProperty]
        public float FrequencyVariation;
        [JsonProperty]
        public float RateOfChange = 1;

        [JsonProperty]
        public const float k_minWeather = 0.0f;
        [JsonProperty]
        public const float k_maxWeather = 100.0f;
        [JsonProperty]
        public const float k_minTemperature = 0.0f;
        [JsonProperty]
        public const float k_maxTemperature = 50.0f;
        [JsonProperty]
        public const float k_factorSunny = 20.0f;
        [JsonProperty]
        public const float k_factorPartlyCloudy = 30.0f;
        [JsonProperty]
        public const float k_factorCloudy = 50.0f;
        [JsonProperty]
        public const float k_factorLightRain = 75.0f;

        [Header("Temperature")]
        [JsonProperty]
        public float MinTemperature = 5;
        [JsonProperty]
        public float MaxTemperature = 35;

        // Runtime
        [JsonProperty]
        private float m_currentTime;
        [JsonProperty]
        private float m_currentFrequency;
        [JsonProperty]
        private int m_factorIndex;

        [JsonProperty]
        private float[] m_weatherFactors = null;

        public int CurrentWeatherIndex => m_factorIndex;

        /// <summary>
        /// Kept in 0..1 by UpdateWetness. [NonSerialized] keeps it out of serializers that honour
        /// that attribute, while [JsonProperty] still writes it to JSON.
        /// </summary>
        [JsonProperty]
        [NonSerialized]
        public float m_trackWetness;

        const float k_baseWetnessRate = 0.015f;

        public float PrevFactor { get; private set; }
        public float CurrentFactor { get; private set; }
        public float NextFactor { get; private set; }

        public float QualifyingTemperature { get; private set; }
        public WeatherType QualifyingWeather { get; private set; }
        public AITrackWetness QualifyingWetness => (QualifyingWeather == WeatherType.HeavyRain || QualifyingWeather == WeatherType.LightRain) ? AITrackWetness.Wet : AITrackWetness.Dry;

        public float CurrentTemperature { get; private set; }
        public float CurrentTemperatureNormalisedToGlobal { get; private set; }

        public float CurrentWeatherFactorNormalised { get; private set; }

        public AITrackWetness Wetness => WetnessToEnum(m_trackWetness);
        /// <summary>
        /// Any wetness above zero up to and including 0.5 is Damp, so 0.5 gives Damp and 0.51 gives
        /// Wet.
        /// </summary>
        public static AITrackWetness WetnessToEnum(float wetness)
        {
            if (wetness > 0.50f)
            {
                return AITrackWetness.Wet;
            }
            else if (wetness > 0.0f)
            {
                return AITrackWetness.Damp;
            }

            return AITrackWetness.Dry;
        }

        /// <summary>
        /// Draws from the shared ServerRace.Rnd, which ChooseBestTyresForWeather also draws from.
        /// </summary>
        private float RandomRange(float min, float max)
        {
            return HMathf.Lerp(min, max, (float)ServerRace.Rnd.NextDouble());
        }

        public WeatherType RandomWeather()
        {
            float factor = RandomRange(MinWeatherFactor, MaxWeatherFactor);
            return GetWeatherTypeForFactor(factor);
        }

        public void Init()
        {
            m_currentTime = 0.0f;
            m_currentFrequency = RandomRange(Frequency - FrequencyVariation, Frequency + FrequencyVariation);
            m_factorIndex = 0;
            m_weatherFactors = new float[50];
            for (int i = 0; i < m_weatherFactors.Length; i++)
            {
                m_weatherFactors[i] = RandomRange(MinWeatherFactor, MaxWeatherFactor);
            }

            // Qualifying weather and temperature come from their own roll, not from the schedule's
            // first slot.
            float factor = RandomRange(MinWeatherFactor, MaxWeatherFactor);
            QualifyingWeather = GetWeatherTypeForFactor(factor);
            float normalisedFactor = normaliseFactor(factor);
            QualifyingTemperature = getTemperatureFromNormalisedFactor(normalisedFactor);

            // A zero-time advance fills PrevFactor, which IsRaining reads on the next line.
            Advance(0.0f);

            m_trackWetness = IsRaining ? 1.0f : 0.0f;
        }

        /// <summary>
        /// Example with RateOfChange 1, a 60 s slot and 50 s already elapsed: Advance(25) reaches
        /// 75, so 60 is subtracted. That leaves 15 s into a newly drawn slot and moves the index on
        /// by one.
        /// </summary>
        public void Advance(float dt)
        {
            m_currentTime += (dt * RateOfChange);

            while (m_currentTime >= m_currentFrequency)
            {
                // Reset
                m_currentTime -= m_currentFrequency;
                m_currentFrequency = RandomRange(Frequency - FrequencyVariation, Frequency + FrequencyVariation);

                // Increment Index
                ++m_factorIndex;
                if (m_factorIndex >= m_weatherFactors.Length)
                {
                    m_factorIndex = 0;
                }
            }

            // GetFactor clamps rather than wraps, so on the last slot NextFactor equals PrevFactor
            // and there is no blend toward slot 0.
            PrevFactor = GetFactor(0);
            NextFactor = GetFactor(1);
            // The blend fraction is elapsed time over slot length, multiplied again by
            // RateOfChange and clamped to 0..1. With rate 1, 30 of 60 s elapsed, Prev 20 and Next
            // 60, CurrentFactor is 40.
            CurrentFactor = HMathf.Lerp(PrevFactor, NextFactor, HMathf.Clamp01((m_currentTime / m_currentFrequency) * RateOfChange));

            CurrentWeatherFactorNormalised = HMathf.InverseLerp(MinWeatherFactor, MaxWeatherFactor, CurrentFactor);
            // Temperature runs opposite to the factor. With a factor range of 0..100, a factor of
            // 25 normalises to 0.25, and with the default 5..35 range gives Lerp(5, 35, 0.75) =
            // 27.5.
            CurrentTemperature = getTemperatureFromNormalisedFactor(CurrentWeatherFactorNormalised);
            CurrentTemperatureNormalisedToGlobal = HMathf.InverseLerp(k_minTemperature, k_maxTemperature, CurrentTemperature);
        }

        /// <summary>
        /// Adds the current slot's rule rate times 0.015 times deltaTime, then clamps to 0..1; a
        /// rate of 2 over one second adds 0.03. Whether the track dries depends on the sign of the
        /// GameRules rates.
        /// </summary>
        public void UpdateWetness(float deltaTime, GameRules Rules)
        {
            var weather = GetWeather(0);
            switch (weather)
            {
                case WeatherType.Sunny:
                    m_trackWetness += Rules.SunnyWetnessRate * k_baseWetnessRate * deltaTime;
                    break;

                case WeatherType.PartlyCloudy:
                    m_trackWetness += Rules.PartlyCloudyWetnessRate * k_baseWetnessRate * deltaTime;
                    break;

                case WeatherType.Cloudy:
                    m_trackWetness += Rules.CloudyWetnessRate * k_baseWetnessRate * deltaTime;
                    break;

                case WeatherType.LightRain:
                    m_trackWetness += Rules.LightRainWetnessRate * k_baseWetnessRate * deltaTime;
                    break;

                case WeatherType.HeavyRain:
                    m_trackWetness += Rules.HeavyRainWetnessRate * k_baseWetnessRate * deltaTime;
                    break;
            }

            m_trackWetness = HMathf.Clamp01(m_trackWetness);
        }

        int[] TemperatureForecast;

        private float GetFactor(int weatherIndex)
        {
            return m_weatherFactors[HMathf.Clamp(m_factorIndex + weatherIndex, 0, m_weatherFactors.Length - 1)];
        }

        private float normaliseFactor(float factor)
        {
            return HMathf.InverseLerp(MinWeatherFactor, MaxWeatherFactor, factor);
        }

        private float getTemperatureFromNormalisedFactor(float factorNormalised)
        {
            return HMathf.Lerp(MinTemperature, MaxTemperature, 1.0f - factorNormalised);
        }

        public float GetTemperature(int weatherIndex)
        {
            float value = GetFactor(weatherIndex);
            float normalised = normaliseFactor(value);

            return getTemperatureFromNormalisedFactor(normalised);
        }

        /// <summary>
        /// Bands are half-open: 20 is PartlyCloudy, 50 is LightRain and 75 is HeavyRain, and None
        /// is never returned.
        /// </summary>
        private WeatherType GetWeatherTypeForFactor(float factor)
        {
            if (factor < k_factorSunny)
            {
                return WeatherType.Sunny;
            }
            else if (factor < k_factorPartlyCloudy)
            {
                return WeatherType.PartlyCloudy;
            }
            else if (factor < k_factorCloudy)
            {
                return WeatherType.Cloudy;
            }
            else if (factor < k_factorLightRain)
            {
                return WeatherType.LightRain;
            }

            return WeatherType.HeavyRain;
        }

        public float GetGloomFactor()
        {
            return 1.0f - (CurrentFactor / MaxWeatherFactor);
        }

        public bool IsRaining => PrevFactor >= k_factorCloudy;

        /// <summary>
        /// Share of the configured factor range at or above 50, on a 0..100 scale. A range of
        /// 0..100 gives 50; a range of 60..100 gives 125, which is clamped to 100.
        /// </summary>
        public float PercentageChanceOfRain => HMathf.Clamp((k_maxWeather * (MaxWeatherFactor - k_factorCloudy) / (MaxWeatherFactor - MinWeatherFactor)), 0, k_maxWeather);

        /// <summary>
        /// A call with no argument binds to this overload, which reads the cached PrevFactor. The
        /// indexed overload reads the schedule directly, and the two agree for index 0 after
        /// Advance.
        /// </summary>
        public WeatherType GetWeather() => GetWeatherTypeForFactor(PrevFactor);
        public WeatherType GetWeather(int weatherIndex = 0) => GetWeatherTypeForFactor(GetFactor(weatherIndex));

        /// <summary>
        /// Dividing by RateOfChange turns the remaining scaled time into real time: 15 left at rate
        /// 1.5 is 10.
        /// </summary>
        public float GetTimeToNextWeather()
        {
            return (m_currentFrequency - m_currentTime) / RateOfChange;
        }

        public float GetTimeToNextWeatherNormalised()
        {
            return 1.0f - (m_currentTime / m_currentFrequency);
        }

        /// <summary>
        /// Only the current and next slots are checked. Returns 0 when it is raining now, the time
        /// until the slot change when the next slot rains, and float.MaxValue otherwise.
        /// </summary>
        public float GetTimeToNextRain()
        {
            WeatherType weather = GetWeather(0);
            if (weather == WeatherType.LightRain || weather == WeatherType.HeavyRain)
            {
                return 0.0f;
            }

            WeatherType nextWeather = GetWeather(1);
            if (nextWeather == WeatherType.LightRain || nextWeather == WeatherType.HeavyRain)
            {
                return (m_currentFrequency - m_currentTime) / RateOfChange;
            }

            return float.MaxValue;
        }

        public bool ShouldCarUseWetTyres(ServerCar car)
        {
            float timeToNextRain = GetTimeToNextRain();
            return HMathf.Approximately(timeToNextRain, 0.0f) || timeToNextRain < car.BestQualifyingLapTime;
        }

        public ETyreType ChooseBestTyresForWeather(ServerCar car, bool randomiseDryTyres)
        {
            if (ShouldCarUseWetTyres(car))
            {
                return ETyreType.Wet;
            }

            if (randomiseDryTyres)
            {
                // Next(0, 16) yields 0..15, so 9..15 choose Hard (7 in 16) and the rest stay on
                // Soft.
                int idx = ServerRace.Rnd.Next(0, 16);
                if (idx > 8)
                {
                    return ETyreType.Hard;
                }
            }

            return ETyreType.Soft;
        }
    }
}

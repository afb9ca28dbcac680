/*
 * Defines small serialisable lookup structs: values per tyre and per driving style, picked by
 * enum, and MappedValue, which remaps a number from an input range to an output range.
 * CarComponentValues holds one MappedValue per car performance aspect, each with default ranges.
 */
using System;
using UnityEngineNetStandard;

namespace QuaroLia
{
    [Serializable()]
    public struct TyreValue
    {
        public float Soft;
        public float Hard;
        public float Wet;

        /// <summary>
        /// Any value other than Soft, Hard or Wet throws ArgumentException.
        /// </summary>
        public float GetValueForTyreType(ETyreType type)
        {
            switch (type)
            {
                case ETyreType.Soft:
                    return Soft;
                case ETyreType.Hard:
                    return Hard;
                case ETyreType.Wet:
                    return Wet;
                default:
                    throw new ArgumentException("Invalid tyre type " + type);
            }
        }
    }

	[Serializable()]
    public struct DrivingStyleValue
    {
        public float Conserve;
        public float Neutral;
        public float Attack;

        public float GetValueForDrivingStyle(EDrivingStyle style)
        {
            switch (style)
            {
                case EDrivingStyle.Conserve:
                    return Conserve;
                case EDrivingStyle.Neutral:
                    return Neutral;
                case EDrivingStyle.Attack:
                    return Attack;
                default:
                    throw new ArgumentException("Invalid driving style " + style);
            }
        }
    }

    [Serializable()]
    public struct MappedValue
    {
        public HVector2 Input;
        public HVector2 Output;

        public float Sample(float v)
        {
            // v is first placed within Input as a clamped 0..1 fraction and then interpolated
            // across Output; for TopSpeed, 200 gives 0.5 and so 0.9, while 600 clamps to 1.0.
            return HMathf.Lerp(Output.x, Output.y, HMathf.Clamp((v - Input.x) / (Input.y - Input.x), 0f, 1f));
        }
        public float Lerp(float t)
        {
            // Takes the fraction directly and skips the Input range.
            return HMathf.Lerp(Output.x, Output.y, HMathf.Clamp(t, 0f, 1f));
        }
        public float Get(float v)
        {
            return Sample(v);
        }
    }

    [Serializable()]
    public class CarComponentValues
    {
        /// <summary>
        /// Inputs of 0..400 map to multipliers of 0.8..1 here and 0.9..1 for the corner values,
        /// while fuel efficiency uses a 0..30 input range.
        /// </summary>
        public MappedValue TopSpeed = new MappedValue { Input = new HVector2(0f, 400f), Output = new HVector2(0.8f, 1f) };
        public MappedValue Acceleration = new MappedValue { Input = new HVector2(0f, 400f), Output = new HVector2(0.8f, 1f) };
        public MappedValue Deceleration = new MappedValue { Input = new HVector2(0f, 400f), Output = new HVector2(0.8f, 1f) };
        public MappedValue FuelEfficiency = new MappedValue  {Input = new HVector2(0f, 30f), Output = new HVector2(0.8f, 1f)};
        public MappedValue LowSpeedCorner = new MappedValue { Input = new HVector2(0f, 400f), Output = new HVector2(0.9f, 1f) };
        public MappedValue MediumSpeedCorner = new MappedValue { Input = new HVector2(0f, 400f), Output = new HVector2(0.9f, 1f) };
        public MappedValue HighSpeedCorner = new MappedValue { Input = new HVector2(0f, 400f), Output = new HVector2(0.9f, 1f) };
    }
}

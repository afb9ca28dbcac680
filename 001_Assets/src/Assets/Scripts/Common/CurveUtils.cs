/*
 * Maps a progress value t through easing curves, which ApplyCurve picks by CurveType; kNone or any
 * unlisted value returns t unchanged. Most curves are shaped for t from 0 to 1 and send 0 to 0 and
 * 1 to 1, but nothing clamps t. In curves have Out mirrors, and InOut curves join two halves at t
 * = 0.5. Hyperbolic functions and their inverses, built from Exp and Log, sit alongside.
 */
using System;
using UnityEngine;

public sealed class CurveUtils
{
    public enum CurveType
    {
        kNone = 0,
        kCubicIn,
        kCubicOut,
        kCubicInOut,
        kSineIn,
        kSineOut,
        kSineInOut,
        kExpoIn,
        kExpoOut,
        kExpoInOut,
        kBounceIn,
        kBounceOut,
        kBounceInOut,
        kSmoothstep
    }

    public static float ApplyCurve(CurveType curveType, float t)
    {
        switch (curveType)
        {
            case CurveType.kCubicIn:
                return CubicIn(t);
            case CurveType.kCubicOut:
                return CubicOut(t);
            case CurveType.kCubicInOut:
                return CubicInOut(t);
            case CurveType.kSineIn:
                return SineIn(t);
            case CurveType.kSineOut:
                return SineOut(t);
            case CurveType.kSineInOut:
                return SineInOut(t);
            case CurveType.kExpoIn:
                return ExpoIn(t);
            case CurveType.kExpoOut:
                return ExpoOut(t);
            case CurveType.kExpoInOut:
                return ExpoInOut(t);
            case CurveType.kBounceIn:
                return BounceIn(t);
            case CurveType.kBounceOut:
                return BounceOut(t);
            case CurveType.kBounceInOut:
                return BounceInOut(t);
            case CurveType.kSmoothstep:
                return Smoothstep(t);
            default:
                return t;
        }
    }

    // Cubic
    public static float CubicIn(float t)
    {
        // accelerating from zero velocity
        return t * t * t;
    }

    // Cubic
    public static float CubicOut(float t)
    {
        // decelerating to zero velocity
        float f = (t - 1);
        // f runs from -1 to 0, so t = 0.5 gives -0.125 + 1 = 0.875.
        return f * f * f + 1;
    }

    public static float CubicInOut(float t)
    {
        // acceleration until halfway, then deceleration
        if (t < 0.5f)
        {
            // 4t³ reaches 0.5 at t = 0.5, where the second half takes over.
            return 4 * t * t * t;
        }
        // f runs from -1 to 0 over the second half; t = 0.75 gives 0.5 × -0.125 + 1 = 0.9375.
        float f = 2 * t - 2;
        return 0.5f * f * f * f + 1;
    }

    /// <summary>
    /// The sine is shifted a quarter period so that t = 0 gives sin(-π/2) + 1 = 0.
    /// </summary>
    public static float SineIn(float t)
    {
        // accelerating from zero velocity
        return Mathf.Sin((t - 1) * Mathf.PI / 2) + 1;
    }

    public static float SineOut(float t)
    {
        // decelerating to zero velocity
        return Mathf.Sin(t * Mathf.PI / 2);
    }

    public static float SineInOut(float t)
    {
        // acceleration until halfway, then deceleration
        return 0.5f * (1 - Mathf.Cos(t * Mathf.PI));
    }

    /// <summary>
    /// The formula alone gives 2^-10 at t = 0, not 0, so that end is returned exactly.
    /// </summary>
    public static float ExpoIn(float t)
    {
        // accelerating from zero velocity
        return (t == 0.0f) ? t : Mathf.Pow(2, 10 * (t - 1));
    }

    /// <summary>
    /// Returns exactly 1 at t = 1, where the formula would give 1 - 2^-10.
    /// </summary>
    public static float ExpoOut(float t)
    {
        // decelerating to zero velocity
        return (t == 1.0f) ? t : 1 - Mathf.Pow(2, -10 * t);
    }

    public static float ExpoInOut(float t)
    {
        // acceleration until halfway, then deceleration
        if (t == 0.0f || t == 1.0f)
        {
            return t;
        }

        if (t < 0.5f)
        {
            // Both halves give 0.5 at t = 0.5, since 2^0 is 1.
            return 0.5f * Mathf.Pow(2, (20 * t) - 10);
        }

        return -0.5f * Mathf.Pow(2, (-20 * t) + 10) + 1;
    }

    public static float BounceIn(float t)
    {
        // accelerating from zero velocity
        return 1 - BounceOut(1 - t);
    }

    /// <summary>
    /// Four parabolic arcs split at 4/11, 8/11 and 9/10; the first rises to exactly 1 at t = 4/11,
    /// and the last ends at 1 when t = 1.
    /// </summary>
    public static float BounceOut(float t)
    {
        // decelerating to zero velocity
        if (t < (4 / 11.0f))
        {
            return (121 * t * t) / 16.0f;
        }

        if (t < (8 / 11.0f))
        {
            return (363 / 40.0f * t * t) - (99 / 10.0f * t) + (17 / 5.0f);
        }

        if (t < (9 / 10.0f))
        {
            return (4356 / 361.0f * t * t) - (35442 / 1805.0f * t) + (16061 / 1805.0f);
        }

        return (54 / 5.0f * t * t) - (513 / 25.0f * t) + (268 / 25.0f);
    }

    public static float BounceInOut(float t)
    {
        // acceleration until halfway, then deceleration
        if (t < 0.5f)
        {
            // Each half squeezes a full bounce into a t-range of 0.5 and halves its height.
            return 0.5f * BounceIn(t * 2);
        }

        return 0.5f * BounceOut(t * 2 - 1) + 0.5f;
    }

    public static float Sinh(float t)
    {
        return (Mathf.Exp(t) - Mathf.Exp(-t)) / 2;
    }

    public static float Asinh(float t)
    {
        return Mathf.Log(t + Mathf.Sqrt(t * t + 1));
    }

    public static float Cosh(float t)
    {
        return (Mathf.Exp(t) + Mathf.Exp(-t)) / 2;
    }

    public static float Acosh(float t)
    {
        // Gives a real result only for t of 1 or more; at t = 1 it returns log(1) = 0.
        return Mathf.Log(t + Mathf.Sqrt(t * t - 1));
    }

    public static float Tanh(float t)
    {
        float exp = Mathf.Exp(t);
        float exp2 = Mathf.Exp(-t);
        return (exp - exp2) / (exp + exp2);
    }

    public static float Atanh(float t)
    {
        // Defined for t strictly between -1 and 1; t = 1 divides by zero.
        return Mathf.Log((1 + t) / (1 - t)) / 2;
    }

    public static double Tanh(double t)
    {
        double exp = Math.Exp(t);
        double exp2 = Math.Exp(-t);
        return (exp - exp2) / (exp + exp2);
    }

    public static double Atanh(double t)
    {
        return Math.Log((1 + t) / (1 - t)) / 2;
    }

    public static float Smoothstep(float t)
    {
        // 3t² - 2t³ has zero slope at both ends; t = 0.25 gives 0.15625.
        return t * t * (3 - 2 * t);
    }
}

/*
 * Gives Averager a Vector2 mean by summing the first numSamples slots and dividing by that count,
 * so (0,2) and (2,4) give (1,3).
 */
using UnityEngine;

/// <summary>
/// Concrete specialization for Vector2s.
/// </summary>
public class Vector2Averager : Averager<Vector2>
{
    public Vector2Averager() : base()
    {
    }

    protected override Vector2 CalculateAverage(int numSamples)
    {
        Vector2 total = Vector2.zero;
        for (int i = 0; i < numSamples; ++i)
        {
            total += m_samples[i];
        }

        return total / numSamples;
    }
}

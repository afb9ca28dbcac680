/*
 * Gives Averager a Vector3 mean by summing the first numSamples slots component by component;
 * (0,0,3) and (2,4,1) average to (1,2,2).
 */
using UnityEngine;

/// <summary>
/// Concrete specialization for Vector3s.
/// </summary>
public class Vector3Averager : Averager<Vector3>
{
    public Vector3Averager() : base()
    {
    }

    protected override Vector3 CalculateAverage(int numSamples)
    {
        Vector3 total = Vector3.zero;
        for (int i = 0; i < numSamples; ++i)
        {
            total += m_samples[i];
        }

        return total / numSamples;
    }
}

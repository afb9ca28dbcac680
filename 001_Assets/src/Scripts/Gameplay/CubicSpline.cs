using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Catmull-Rom spline through a list of points, looked up by distance along it.
/// </summary>
public class CubicSpline
{
    private const int k_samplesPerSegment = 16;

    private readonly Vector3[] m_points;
    private readonly bool m_isLooping;
    private readonly int m_segmentCount;
    private readonly float[] m_sampleDistances;

    public float Dist { get; private set; }

    public CubicSpline(IList<Vector3> points, bool isLooping)
    {
        m_points = new Vector3[points.Count];
        points.CopyTo(m_points, 0);
        m_isLooping = isLooping;
        m_segmentCount = isLooping ? m_points.Length : m_points.Length - 1;

        m_sampleDistances = new float[m_segmentCount * k_samplesPerSegment + 1];
        Vector3 previous = m_points[0];
        for (int i = 1; i < m_sampleDistances.Length; i++)
        {
            Vector3 current = Evaluate((float)i / k_samplesPerSegment);
            m_sampleDistances[i] = m_sampleDistances[i - 1] + Vector3.Distance(previous, current);
            previous = current;
        }
        Dist = m_sampleDistances[m_sampleDistances.Length - 1];
    }

    public Vector3 GetSplinePoint(float d)
    {
        if (m_isLooping && Dist > 0)
        {
            d %= Dist;
            if (d < 0)
            {
                d += Dist;
            }
        }
        d = Mathf.Clamp(d, 0, Dist);

        int low = 0;
        int high = m_sampleDistances.Length - 1;
        while (high - low > 1)
        {
            int mid = (low + high) / 2;
            if (m_sampleDistances[mid] <= d)
            {
                low = mid;
            }
            else
            {
                high = mid;
            }
        }

        float span = m_sampleDistances[high] - m_sampleDistances[low];
        float fraction = span > 0 ? (d - m_sampleDistances[low]) / span : 0;
        return Evaluate((low + fraction) / k_samplesPerSegment);
    }

    public Vector3[] Interpolate(int count, float start, float end)
    {
        Vector3[] result = new Vector3[count];
        for (int i = 0; i < count; i++)
        {
            float t = count > 1 ? (float)i / (count - 1) : 0;
            result[i] = GetSplinePoint((start + (end - start) * t) * Dist);
        }
        return result;
    }

    private Vector3 Evaluate(float position)
    {
        int segment = Mathf.Clamp(Mathf.FloorToInt(position), 0, m_segmentCount - 1);
        float t = position - segment;

        Vector3 p0 = PointAt(segment - 1);
        Vector3 p1 = PointAt(segment);
        Vector3 p2 = PointAt(segment + 1);
        Vector3 p3 = PointAt(segment + 2);

        float t2 = t * t;
        float t3 = t2 * t;
        return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
    }

    private Vector3 PointAt(int index)
    {
        if (m_isLooping)
        {
            return m_points[(index % m_points.Length + m_points.Length) % m_points.Length];
        }
        return m_points[Mathf.Clamp(index, 0, m_points.Length - 1)];
    }
}

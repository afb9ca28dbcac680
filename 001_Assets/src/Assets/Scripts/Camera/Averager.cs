using UnityEngine;

/// <summary>
/// Utility class to calculate the average value of a set of N samples
/// </summary>
/// <typeparam name="T">Type of value</typeparam>
public abstract class Averager<T>
{
    protected const int kNumSamples = 6;
    protected T m_value = default(T);
    protected T[] m_samples = new T[kNumSamples];
    protected int m_sampleCount;
    protected bool m_requiresNumSamples;

    protected Averager()
    {
    }

    /// <summary>
    /// Adds a sample to the bucket, may overwrite existing sample if circular buffer.
    /// </summary>
    /// <param name="sample">Sample to add</param>
    public void AddSample(T sample)
    {
        // The count keeps growing past kNumSamples while the modulo wraps the write slot, so the
        // oldest sample is overwritten.
        m_samples[m_sampleCount++ % kNumSamples] = sample;
        if (m_requiresNumSamples)
        {
            if (m_sampleCount >= kNumSamples)
            {
                m_value = CalculateAverage(kNumSamples);
            }
        }
        else
        {
            // Without RequiresNumSamples, averaging starts at two samples and reads only the
            // filled slots; after three adds it averages slots 0 to 2.
            if (m_sampleCount >= 2)
            {
                m_value = CalculateAverage(Mathf.Min(m_sampleCount, kNumSamples));
            }
        }
    }

    /// <summary>
    /// Tells you if we have enough data to compute the first value.
    /// </summary>
    public bool FirstValue()
    {
        // True only on the single add that produced the first average; every later add returns
        // false.
        if (m_requiresNumSamples)
        {
            return m_sampleCount == kNumSamples;
        }
        else
        {
            return m_sampleCount == 2;
        }
    }

    /// <summary>
    /// Convert to this value when set the RequiresNumSamples property
    /// </summary>
    public bool RequiresNumSamples
    {
        set { m_requiresNumSamples = value; }
    }

    /// <summary>
    /// Current averaged value
    /// </summary>
    public T Value
    {
        get { return m_value; }
    }

    /// <summary>
    /// Clears out the samples.
    /// </summary>
    public void Reset()
    {
        // Old samples stay in the array, but the restarted count only ever averages slots written
        // since the reset.
        m_sampleCount = 0;
        m_value = default(T);
    }

    protected abstract T CalculateAverage(int numSamples);
}

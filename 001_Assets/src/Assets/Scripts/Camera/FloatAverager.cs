/// <summary>
/// Concrete specialization for floats.
/// </summary>
public class FloatAverager : Averager<float>
{
    public FloatAverager() : base()
    {
    }

    /// <summary>
    /// Reads slots 0 to numSamples - 1, and AddSample never passes more than the filled count,
    /// capped at six; samples 2, 4 and 6 average 4.
    /// </summary>
    protected override float CalculateAverage(int numSamples)
    {
        float total = 0;
        for (int i = 0; i < numSamples; ++i)
        {
            total += m_samples[i];
        }

        return total / numSamples;
    }
}

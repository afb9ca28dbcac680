/// <summary>
/// The six fitted components. Car stats are sums over all six.
/// </summary>
[System.Serializable]
public class CarLoadout
{
    public CarComponent m_frontWing;
    public CarComponent m_rearWing;
    public CarComponent m_suspension;
    public CarComponent m_brakes;
    public CarComponent m_engine;
    public CarComponent m_gearbox;

    /// <summary>
    /// Returns the power level of the car, based on all the component's powers added together
    /// </summary>
    /// <returns></returns>
    public float Power(float scale = 1.0f)
    {
        return ScaleAndSum(scale,
            m_frontWing.Power,
            m_rearWing.Power,
            m_suspension.Power,
            m_brakes.Power,
            m_engine.Power,
            m_gearbox.Power);
    }

    /// <summary>
    /// Returns the aero level of the car, based on all the component's aero added together
    /// </summary>
    /// <returns></returns>
    public float Aero(float scale = 1.0f)
    {
        return ScaleAndSum(scale,
            m_frontWing.Aero,
            m_rearWing.Aero,
            m_suspension.Aero,
            m_brakes.Aero,
            m_engine.Aero,
            m_gearbox.Aero);
    }

    /// <summary>
    /// Returns the grip level of the car, based on all the component's grip added together
    /// </summary>
    /// <returns></returns>
    public float Grip(float scale = 1.0f)
    {
        return ScaleAndSum(scale,
            m_frontWing.Grip,
            m_rearWing.Grip,
            m_suspension.Grip,
            m_brakes.Grip,
            m_engine.Grip,
            m_gearbox.Grip);
    }

    /// <summary>
    /// Time the pit stop will take based on the components fitted to the car
    /// </summary>
    /// <returns></returns>
    public float PitStopTime()
    {
        // Unlike the stats, pit stop time and reliability are summed without clamping.
        float time = m_frontWing.PitStopTime +
            m_rearWing.PitStopTime +
            m_suspension.PitStopTime +
            m_brakes.PitStopTime +
            m_engine.PitStopTime +
            m_gearbox.PitStopTime;

        return time;
    }

    /// <summary>
    /// Total reliability of the components fitted to the car
    /// </summary>
    /// <returns></returns>
    public float TotalReliability()
    {
        float reliability = m_frontWing.Reliability +
                            m_rearWing.Reliability +
                            m_suspension.Reliability +
                            m_brakes.Reliability +
                            m_engine.Reliability +
                            m_gearbox.Reliability;

        return reliability;
    }

    /// <summary>
    /// Turns a percentage into a fraction, so 80 gives 0.8.
    /// </summary>
    public float FrontWingReliabilityFactor { get { return m_frontWing.Reliability * 0.01f; } }
    public float RearWingReliabilityFactor { get { return m_rearWing.Reliability * 0.01f; } }
    public float SuspensionReliabilityFactor { get { return m_suspension.Reliability * 0.01f; } }
    public float BrakesReliabilityFactor { get { return m_brakes.Reliability * 0.01f; } }
    public float EngineReliabilityFactor { get { return m_engine.Reliability * 0.01f; } }
    public float GearboxReliabilityFactor { get { return m_gearbox.Reliability * 0.01f; } }

    // Power level is the sum of all component levels
    public int PowerLevel
    {
        get
        {
            return GetComponentPowerLevel(m_frontWing) +
                GetComponentPowerLevel(m_rearWing) +
                GetComponentPowerLevel(m_suspension) +
                GetComponentPowerLevel(m_brakes) +
                GetComponentPowerLevel(m_engine) +
                GetComponentPowerLevel(m_gearbox);
        }
    }

    /// <summary>
    /// Expects exactly six percentages. Each is scaled, the sum is clamped to 0..1. Example:
    /// 10+20+15+5+30+10 gives 0.9 at scale 1, and scale 1.5 gives 1.35, clamped to 1.
    /// </summary>
    private float ScaleAndSum(float scale, params int[] values)
    {
        float sum = ((values[0] * 0.01f) * scale) +
            ((values[1] * 0.01f) * scale) +
            ((values[2] * 0.01f) * scale) +
            ((values[3] * 0.01f) * scale) +
            ((values[4] * 0.01f) * scale) +
            ((values[5] * 0.01f) * scale);

        return System.Math.Max(System.Math.Min(sum, 1.0f), 0.0f);
    }

    /// <summary>
    /// Adds the four raw integer stats. Pit stop time is not part of the level.
    /// </summary>
    private int GetComponentPowerLevel(CarComponent component)
    {
        return component.Aero + component.Grip + component.Power + component.Reliability;
    }
}

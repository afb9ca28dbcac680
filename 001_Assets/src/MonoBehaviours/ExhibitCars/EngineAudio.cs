using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Complete engine audio system to handle simple idle and rpm sounds, offload and load, ambient sound effect
/// </summary>
public class EngineAudio : MonoBehaviour
{
    /// <summary>
    /// Multiplier for the load factor when used to denote engine 'load'
    /// </summary>
    private const float k_loadScale = 4.757f;

    /// <summary>
    /// Smoothing factor when lerping over the load to determine how fast load volumes change
    /// </summary>
    private const float k_loadSmoothing = 0.25f;

    /// <summary>
    /// Smoothing factor when lerpeing the RPM (speed) that the engine is running at
    /// </summary>
    private const float k_rpmSmoothing = 2.5f;

    /// <summary>
    /// Damping used when lerping the ambient RPM (as determined by the ambient pipe delay) to avoid jumping noises
    /// </summary>
    private const float k_ambSmoothing = 1f / 8f;

    /// <summary>
    /// Cross-fade window between 'lowRPM' and 'highRPM' sound effects per RPM clip
    /// </summary>
    private const float k_crossFade = 1f;

    /// <summary>
    /// Size of the ring buffer, storing samples of the last N frames
    /// </summary>
    private const int k_bufferSize = 25;

    /// <summary>
    /// Maps Speed (0..1) to Rpm whenever Speed is set.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_gearing = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    /// <summary>
    /// Combined RPM that the engine audio represents.  This represents the speed that the engine is set to.
    /// When looping over multiple clips, normally 3:  first loop will use the 0 <--> (1/3) value, second uses (1/3) <--> (2/3),
    /// third uses (2/3) <--> 1f
    /// </summary>
    [SerializeField, Range(0f, 1f)]
    private float m_rpm = 0f;

    /// <summary>
    /// Parent object of engine audio clips representing engine on
    /// </summary>
    [SerializeField]
    private Transform m_onRoot;

    /// <summary>
    /// Parent object of engine audio clips representing engine off, optional
    /// </summary>
    [SerializeField]
    private Transform m_offRoot;

    /// <summary>
    /// Ambient module containing information for the ambient audio clips and control variables, optional
    /// </summary>
    [SerializeField]
    private AmbientModule m_ambientModule;

    /// <summary>
    /// The on, off and ambient lists are indexed by the same clip slot s, so their counts must
    /// match.
    /// </summary>
    private List<DampedAudioSource> m_onSources = new List<DampedAudioSource>();
    private List<DampedAudioSource> m_offSources = new List<DampedAudioSource>();
    private List<DampedAudioSource> m_ambSources = new List<DampedAudioSource>();
    private float m_volumeOn = 1f, m_volumeOff = 0f;
    private float m_rpmThresh = 1f;
    private float m_load = 0.5f;
    private float m_loadFac = 0.5f;
    private float m_dampedRpm;
    private float m_speed = 0f;
    private int m_clipCount = 0;
    private float m_volume = 1f;
    private bool m_hasOffload = false;
    private bool m_hasAmbient = false;
    private float m_sampleDelta = 0.1f;
    /// <summary>
    /// Ring buffer of one rpm sample per frame, filled only while ambient is active.
    /// </summary>
    private float[] m_buffer = new float[k_bufferSize];
    private bool m_isSetup = false;
    private float m_ambRpm;
    private int m_bufferIndex;
    private float m_wetFactor = 1f;

    /// <summary>
    /// Speed represented by the engine (given as multi-clip combined value)
    /// </summary>
    public float Rpm
    {
        get
        {
            return m_rpm;
        }

        set
        {
            m_rpm = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// Gets the calculated load (by RPM difference) on the engine
    /// </summary>
    public float EngineLoad { get { return m_load; } }

    /// <summary>
    /// Gets/sets the master volume of the audio system
    /// </summary>
    public float Volume
    {
        get
        {
            return m_volume;
        }
        set
        {
            m_volume = value;
        }
    }

    /// <summary>
    /// Gets/sets the 'wet' volume of the ambient clips relative to the rest of the audio system
    /// </summary>
    public float WetFactor
    {
        get
        {
            return m_wetFactor;
        }
        set
        {
            m_wetFactor = value;
        }
    }

    /// <summary>
    /// Gets/sets the delay of the ambient clips (time in real seconds, not proportional to voltage)
    /// </summary>
    public float Delay
    {
        // Requires m_ambientModule to be assigned. Changing Delay after Setup does not update
        // m_sampleDelta, which only Setup computes.
        get
        {
            return m_ambientModule.m_ambDelay;
        }
        set
        {
            m_ambientModule.m_ambDelay = value;
        }
    }

    public float Speed
    {
        get
        {
            return m_speed;
        }

        set
        {
            m_speed = Mathf.Clamp01(value);
			float newRpm = m_gearing.Evaluate(m_speed);

			// Goes through the Rpm setter, so the curve output is clamped to [0,1] as well.
			Rpm = newRpm;
        }
    }

    private void OnEnable()
    {
        // Start has not run on the first enable, so Setup waits for it; later re-enables re-run
        // Setup to rebuild the source lists.
        if (m_isSetup)
        {
            Setup();
        }
    }

    private void Start()
    {
        Setup();
    }

    private void Update()
    {
        // SampleRpm must run before CalculateAmbRpm so the buffer holds this frame's rpm before
        // the delayed read; volumes are set last from all three results.
        CalculateEngineLoad();

        SampleRpm();

        CalculateAmbRpm();

        UpdateVolumeAndPitch();
    }

    private void Setup()
    {
        // populate clips, checking that they have correct components (i.e. are being assigned)
        PopulateAudioList(m_onRoot, m_onSources);
        // The on clips set the slot count; offload and ambient are dropped unless their counts
        // match it.
        m_clipCount = m_onSources.Count;

        // if we have an offload clip populate it
        if (m_offRoot != null && m_offRoot.gameObject.activeSelf)
        {
            // An empty off root disables offload silently; only a non-zero mismatch logs.
            PopulateAudioList(m_offRoot, m_offSources);
            // we will only enable this if there are the same number of clips as the on module
            m_hasOffload = m_clipCount == m_offSources.Count;

            if (!m_hasOffload && m_offSources.Count > 0)
            {
                Debug.LogError("ERROR! Offload Disabled! On and off clip count must be the same! " + m_clipCount + " != " + m_offSources.Count);
            }
        }

        // if we have an ambient clip also populate it, if the clip exists
        if (m_ambientModule != null && m_ambientModule.m_ambRoot != null && m_ambientModule.m_ambRoot.gameObject.activeInHierarchy)
        {
            // Checked with activeInHierarchy, while the off root only checks activeSelf.
            PopulateAudioList(m_ambientModule.m_ambRoot, m_ambSources);
            // we will only enable this if there are the same number of clips as the on module
            m_hasAmbient = m_clipCount == m_ambSources.Count;

            if (!m_hasAmbient && m_ambSources.Count > 0)
            {
                Debug.LogError("ERROR! Ambient Disabled! On and ambient clip count must be the same! " + m_clipCount + " != " + m_ambSources.Count);
            }
        }

        // set the RPM thresh assuming that the hingepoints are equal-sized
        if (m_clipCount > 1)
        {
            // Equal windows: three clips give 1/3, so clip 0 covers [0, 1/3), clip 1 [1/3, 2/3)
            // and clip 2 [2/3, 1].
            m_rpmThresh = 1f / (float)m_clipCount;
        }
        else
        {
            m_rpmThresh = 1f;
        }

        // calculate the sample size so that we take 25 samples over the length of the ambient delay
        if (m_hasAmbient)
        {
            m_sampleDelta = Mathf.Max(25f / m_ambientModule.m_ambDelay, 1f / 30f);
        }

        // we only need to set up once
        m_isSetup = true;
    }

    /// <summary>
    /// Populates an audio souce list from enabled DampedAudioSource components
    /// </summary>
    private void PopulateAudioList(Transform root, List<DampedAudioSource> audioList)
    {
        audioList.Clear();
        for (int i = 0; i < root.childCount; i++)
        {
            DampedAudioSource audioSource = root.GetChild(i).GetComponent<DampedAudioSource>();
            if (audioSource != null && audioSource.gameObject.activeSelf)
            {
                audioList.Add(audioSource);
            }
        }
    }

    /// <summary>
    /// The amount engine load relative to the RPM of the engine.  If the load is 'higher' than engine RPM (i.e. the wheels are driving the engine)
    /// volumes switch to the 'load' clips
    /// </summary>
    private void CalculateEngineLoad()
    {
        // if we have a off root, calculate the load and select a loop volume
        if (m_hasOffload)
        {
            // calculate a damped rpm by lerping over a list of rpm values
            m_dampedRpm = Mathf.Lerp(m_dampedRpm, m_rpm, (Time.deltaTime / k_rpmSmoothing));

            // find the load by caluclating the difference between RPM and damped RPM
            m_load = Mathf.Clamp01((m_rpm - m_dampedRpm) * k_loadScale + 0.5f);

            // raise the load to a minium of 3/8ths, to ensure the offload sounds are as catchy
            m_loadFac = 0.375f + (m_load * k_loadSmoothing);

            // sin in/out crossfading between on/off -> it just sounds better
            m_volumeOn = CurveUtils.SineInOut(Mathf.Clamp01(m_loadFac));
            // Off volume is the complement of on volume, so the two always sum to 1. m_loadFac
            // stays within [0.375, 0.625]: steady rpm gives load 0.5 and m_loadFac 0.5; rpm 0.6
            // against damped 0.5 gives load 0.976 and m_loadFac 0.619.
            m_volumeOff = 1f + (-CurveUtils.SineInOut(Mathf.Clamp01(m_loadFac)));
        }
        else
        {
            // Without offload m_load keeps its last value (0.5 initially), which still feeds the
            // ambient load curve.
            m_volumeOn = 1f;
            m_volumeOff = 0f;
        }
    }

    /// <summary>
    /// For each of the audio loops, CalculateEngineLoad the distance between RPM and the start and stop bounds, then set the pitches
    /// and volumes accordingly
    /// </summary>
    private void UpdateVolumeAndPitch()
    {
        // loop over each clip and CalculateEngineLoad it's values
        for (int s = 0; s < m_clipCount; s++)
        {

            // get the start/stop window for the audio clip at this index
            float windowStart = (s) * m_rpmThresh;
            // Three clips at rpm 0.5: clip 1 gets rpmClip 0.5, clip 0 gets 1.5 and clip 2 gets
            // -0.5; SetPitchFactor clamps such out-of-window values.
            float windowEnd = (1 + s) * m_rpmThresh;

            // get the frame Rpm in relation to this window (i.e. value between [0,1]).  
            float rpmClip = (m_rpm - windowStart) / (windowEnd - windowStart);

            // ambient Rpm in relation to the window
            float ambClip = (m_ambRpm - windowStart) / (windowEnd - windowStart);

            // initialise fadeVolumes to 1.  This is overriden later.
            float fadeVolume = 1f, fadeVolumeAmb = 1f;

            // set a window for fading between clips
            float windowHigh = 0.5f;
            // With k_crossFade 1 the fade-out input of clip s (rpmClip - 0.5) equals the fade-in
            // input of clip s+1 (its rpmClip + 0.5), so neighbouring fades are complementary and
            // sum to 1. The first clip never fades in from below and the last never fades out
            // above.
            float windowLow = 0.5f;

            // check which sound effect is more important, and fade accordingly
            if (rpmClip > windowHigh && s < m_clipCount - 1)
            {
                // cron fade between this and the next clip
                fadeVolume = 1f - CurveUtils.SineInOut(Mathf.Clamp01((rpmClip - windowHigh) / k_crossFade));
            }
            else if (rpmClip < windowLow && s > 0)
            {
                // cron fade between this and the previous clip
                fadeVolume = CurveUtils.SineInOut(Mathf.Clamp01((rpmClip + windowLow) / k_crossFade));
            }

            // update the pitch and volume values for online and offload audio sides
            m_onSources[s].Volume = m_volumeOn * fadeVolume * m_volume;
            // On and off sources share fade and pitch, so each on/off pair moves together and only
            // the load split differs.
            m_onSources[s].SetPitchFactor(rpmClip);
            if (m_hasOffload)
            {
                m_offSources[s].Volume = m_volumeOff * fadeVolume * m_volume;
                m_offSources[s].SetPitchFactor(rpmClip);
            }

            // update ambient volumes
            if (m_hasAmbient)
            {
                // normally we don't want full amb volume:  we want a softer, more distant sound.  
                // So crossfade between amb clips if we're near the start/end of a clip


                // check which sound effect is more important, and fade accordingly
                if (ambClip > windowHigh && s < m_clipCount - 1)
                {
                    // cron fade between this and the next clip
                    fadeVolumeAmb = 1f - CurveUtils.SineInOut(Mathf.Clamp01((ambClip - windowHigh) / k_crossFade));
                }
                else if (ambClip < windowLow && s > 0)
                {
                    // cron fade between this and the previous clip
                    fadeVolumeAmb = CurveUtils.SineInOut(Mathf.Clamp01((ambClip + windowLow) / k_crossFade));
                }

                // Wet factor scales only the ambient sources, on top of their crossfade.
                fadeVolumeAmb *= m_wetFactor;

                // also scale by the volume at this point in time
                float ambRpmVol = m_ambientModule.m_ambRpmVolume.Evaluate(m_ambRpm);
                // m_load only updates while offload is active.
                float ambLoadVol = m_ambientModule.m_ambLoadVolume.Evaluate(m_load);

                m_ambSources[s].Volume = fadeVolumeAmb * m_volume * ambRpmVol * ambLoadVol;
                // Ambient pitch follows the delayed, damped m_ambRpm rather than the live rpm.
                m_ambSources[s].SetPitchFactor(ambClip);
            }
        }
    }

    /// <summary>
    /// If the delay window is greater than 0, save the last N RPM values into a ring buffer.
    /// </summary>
    private void SampleRpm()
    {
        if (m_hasAmbient)
        {
            // Written once per frame regardless of m_sampleDelta, so the buffer covers the last 25
            // frames.
            m_buffer[m_bufferIndex] = m_rpm;

            // increment index, wrapping around if we exceed the buffer size
            m_bufferIndex++;
            if (m_bufferIndex > (k_bufferSize - 1))
            {
                m_bufferIndex = 0;
            }
        }
    }

    /// <summary>
    /// Use the ambient delay window to get the Rpm from N frames ago, wrapping around if needs be
    /// </summary>
    private void CalculateAmbRpm()
    {
        // Runs after SampleRpm, so m_bufferIndex points at the oldest sample and this frame's rpm
        // is one slot before it. Slots not yet written still hold 0.
        if (m_hasAmbient)
        {
            // get the index for the rpm from N samples ago
            int delayIndex = m_bufferIndex - Mathf.RoundToInt(m_ambientModule.m_ambDelay / m_sampleDelta);

            // wrap around if it goes below zero
            while (delayIndex < 0)
            {
                // Adds whole buffer lengths until the index is back in range.
                delayIndex += k_bufferSize;
            }

            // get the rpm at that index
            float ambRpm = m_buffer[delayIndex];

            // damp the amb rpm by lerping over time
            m_ambRpm = Mathf.Lerp(m_ambRpm, ambRpm, Time.deltaTime / k_ambSmoothing);
        }
    }

    /// <summary>
    /// Plain serialized settings; EngineAudio reads them directly and the Delay property writes
    /// m_ambDelay.
    /// </summary>
    [Serializable]
    public class AmbientModule
    {
        /// <summary>
        /// Parent object of ambient clip.  Each clip child should be (confiured with the same parameters) and match the number of
        /// RPM clips
        /// </summary>
        public Transform m_ambRoot;

        /// <summary>
        /// Amount of realtime seconds before RPM changes are heard by the ambient clips.
        /// </summary>
        public float m_ambDelay = 2f;

        /// <summary>
        /// Volume at different RPM values, relative to master volume.
        /// </summary>
        public AnimationCurve m_ambRpmVolume = AnimationCurve.Linear(0f, 1f, 1f, 1f);

        /// <summary>
        /// Volume at different engine load values, relative to master volume.
        /// </summary>
        public AnimationCurve m_ambLoadVolume = AnimationCurve.Linear(0f, 1f, 1f, 1f);
    }
}

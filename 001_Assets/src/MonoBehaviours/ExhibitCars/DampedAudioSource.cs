using UnityEngine;

/// <summary>
/// Simple class to damp changes to audio source volume
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class DampedAudioSource : MonoBehaviour
{
    private AudioSource m_audioSource;
    private float m_targetVolume;
    private float m_pitchFactor;

    /// <summary>
    /// Damping applied to volume changes.  Higher value slows volume changes from target value
    /// </summary>
    [SerializeField]
    private float m_damping = 1f;

    [SerializeField]
    private float m_startPitch = 0.9f;

    [SerializeField]
    private float m_stopPitch = 1.1f;

    [SerializeField]
    private float m_volume = 1f;

    /// <summary>
    /// Sets target volume to apply to audio source
    /// </summary>
    public float Volume
    {
        get
        {
            return m_targetVolume;
        }

        set
        {
            // The target is stored already scaled by m_volume, so the getter returns the scaled
            // value: set 0.5 with m_volume 0.8 and it reads 0.4.
            if (value * m_volume != m_targetVolume)
            {
                m_targetVolume = value * m_volume;
                // Re-enables Update, and the AudioSource that Update disables when pausing at zero
                // volume.
                enabled = true;
                if (!m_audioSource.enabled)
                {
                    m_audioSource.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Gets/sets the minimum pitch applied when SetPitchFactor is called with a value of 0.
    /// </summary>
    public float MinPitch
    {
        get
        {
            return m_startPitch;
        }

        set
        {
            m_startPitch = value;
            // Guarded because the setter can run before Awake caches the source.
            if (m_audioSource != null)
            {
                SetPitchFactor(m_pitchFactor);
            }
        }
    }

    /// <summary>
    /// Gets/sets the maximum pitch applied when SetPitchFactor is called with a value of 1.
    /// </summary>
    public float MaxPitch
    {
        get
        {
            return m_stopPitch;
        }

        set
        {
            m_stopPitch = value;
            if (m_audioSource != null)
            {
                SetPitchFactor(m_pitchFactor);
            }
        }
    }


    /// <summary>
    /// Gets the audio source to modify properties that aren't exposed.
    /// </summary>
    public AudioSource AudioSource
    {
        get
        {
            return m_audioSource;
        }
    }

    /// <summary>
    /// Set pitch of audio source (lerps between start and stop pitch, using value as [0,1] weight)
    /// </summary>
    /// <param name="x">Value used to lerp between start and stop pitch</param>
    public void SetPitchFactor(float x)
    {
        m_pitchFactor = x;
        // Mathf.Lerp clamps x to [0,1], so pitch always stays between start and stop pitch.
        m_audioSource.pitch = Mathf.Lerp(m_startPitch, m_stopPitch, x);
    }


    private void Awake()
    {
        m_audioSource = GetComponent<AudioSource>();
        // Starts idle; Update only runs after Volume changes the target.
        enabled = false;
    }

    private void Update()
    {
        float diff = Mathf.Abs(m_audioSource.volume - m_targetVolume);
        // Dividing by the remaining difference makes each step about deltaTime / m_damping, a
        // steady 1/m_damping per second: damping 1, diff 0.5 and dt 0.02 give t 0.04 and a 0.02
        // step.
        m_audioSource.volume = Mathf.Lerp(
            m_audioSource.volume,
            m_targetVolume,
            Mathf.Clamp01(Time.deltaTime / m_damping / diff));

        // diff was measured before this frame's step, so the component stays on one frame after
        // arriving.
        if (diff < float.Epsilon)
        {
            enabled = false;
        }

        // pause when volume zero
        if (m_audioSource.isPlaying)
        {
            if (m_audioSource.volume < float.Epsilon)
            {
                m_audioSource.enabled = false;
                m_audioSource.Pause();
            }
        }
        // resume playing when volume above zero
        else if (m_audioSource.volume > 0f)
        {
            m_audioSource.Play();
        }
    }
}

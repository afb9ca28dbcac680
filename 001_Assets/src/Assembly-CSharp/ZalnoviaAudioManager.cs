/*
 * Plays music, ambient loops and one-shot sounds in response to audio events, looking clips up by
 * name in dictionaries built from the serialized resource arrays. Start loads saved volume levels
 * from PlayerPrefs, applies them to the master mixer and indexes the clips. About 0.1 s later it
 * auto-plays the configured music track unless the mixer's music level is at the -80 floor. Music
 * changes crossfade: OnPlayMusic and OnStopMusic set the fade flags and start time, and Update
 * drives the volume curve and swaps clips once fade-out ends. The two static volumes are shared by
 * all instances and persisted whenever a volume event changes them.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Collections.Generic;

public class ZalnoviaAudioManager : EventSubscriber
{
    /// <summary>
    /// This is static, so it can be read without an instance. It holds the value last loaded from
    /// PlayerPrefs or set by a volume event, not the live mixer level, which OnMute overrides.
    /// </summary>
    public static float SFXVolume
    {
        get
        {
            return m_sfxVolume;
        }
    }
    public static float MusicVolume
    {
        get
        {
            return m_musicVolume;
        }
    }

    /// <summary>
    /// Each key names both the PlayerPrefs entry and the master mixer's exposed parameter, so the
    /// stored value and the mixer value share one name.
    /// </summary>
    private const string k_musicVolumeKey = "MusicVolume";
    private const string k_sfxVolumeKey = "SFXVolume";

    [SerializeField]
    private AudioResource[] m_musicClips;
    [SerializeField]
    private AudioResource[] m_ambientClips;
    [SerializeField]
    private AudioResource[] m_soundClips;

    // this is set from the editor when enum classes have been changed
    [HideInInspector]
    [SerializeField]
    private bool m_enumsOutOfDate = false;
    public bool EnumsOutOfDate { get { return m_enumsOutOfDate; } }


    /// <summary>
    /// Crossfade state: the clip, volume and pitch to start once fade-out ends, plus the fade's
    /// start time, starting volume and phase. The code below never sets both phase flags at once.
    /// </summary>
    private AudioClip m_nextMusicClip = null;
    private float m_nextMusicClipVolume = 1f;
    private float m_nextMusicClipPitch = 1f;

    private float m_musicFadeStart = 0f;
    private float m_musicFadeStartVolume = 1f;
    private bool m_musicFadingOut = false;
    private bool m_musicFadingIn = false;

    [Space]
    [SerializeField]
    private AudioManagerSettings m_settings = new AudioManagerSettings();

    /// <summary>
    /// Keyed by AudioResource.Name and filled once in InitialiseClips.
    /// </summary>
    private Dictionary<string, AudioResource> m_soundDict = new Dictionary<string, AudioResource>();
    private Dictionary<string, AudioResource> m_musicDict = new Dictionary<string, AudioResource>();
    private Dictionary<string, AudioResource> m_ambientDict = new Dictionary<string, AudioResource>();


    private static float m_sfxVolume = 1f;
    private static float m_musicVolume = 1f;

    /// <summary>
    /// Normalised form of an event parameter: a clip id plus volume and pitch multipliers, both
    /// defaulting to 1.
    /// </summary>
    private class AudioEventParams
    {
        public string m_id = String.Empty;
        public float m_volume = 1f;
        public float m_pitch = 1f;
    }

    [System.Serializable]
    public struct AudioManagerSettings
    {
        public AudioMixer m_masterMixer;
        public AudioSource m_musicSource;
        public AudioSource m_ambientSource;

        /// <summary>
        /// Indexed by AudioResource.Channel; OnPlayOneShotSound clamps larger indices to the last
        /// entry.
        /// </summary>
        public AudioChannel[] m_soundChannels;

        /// <summary>
        /// Seconds for each half of a music change: fade-out takes this long, then fade-in takes
        /// this long again.
        /// </summary>
        public float m_musicCrossfadeTime;
        public MusicClipNames m_autoPlayMusic;
    }

    void Start()
    {
        // Prefs are read before SetVolumes so the mixer starts at the saved levels, and clips are
        // indexed before the delayed auto-play looks them up.
        GetPlayerPrefs();

        InitialiseClips();
        SetVolumes();

        Invoke("DelayedStartMusic", 0.1f);
    }

    void Update()
    {
        // Progress through the current fade half, clamped to 0..1; for example, with a 2 s
        // crossfade, 0.5 s after the fade started lerp is 0.25.
        float lerp = Mathf.Clamp01((Time.time - m_musicFadeStart) / m_settings.m_musicCrossfadeTime);
        if (m_musicFadingOut)
        {
            float volume = (1f - CurveUtils.SineInOut(lerp)) * m_musicFadeStartVolume; // 1 -> curve (0 -> 0.5 Sin 90 -> 1) * volume 
            m_settings.m_musicSource.volume = volume;
            
            // When fade-out finishes, it switches to the queued clip and begins fade-in from
            // silence. With nothing queued, it clears the clip and ends the fade.
            if (lerp >= 1f)
            {
                m_musicFadingOut = false;
                m_musicFadingIn = true;
                m_musicFadeStart = Time.time;

                if (m_nextMusicClip != null)
                {
                    m_settings.m_musicSource.clip = m_nextMusicClip;
                }
                else
                {
                    m_settings.m_musicSource.clip = null;
                    m_musicFadingIn = false;
                }
                m_nextMusicClip = null;

                // The source is silenced and paused before Play, so the new clip starts at volume
                // 0 and the fade-in ramps it up to m_nextMusicClipVolume.
                m_settings.m_musicSource.volume = 0f;
                m_settings.m_musicSource.Pause();

                if (m_settings.m_musicSource.clip != null)
                {
                    m_settings.m_musicSource.pitch = m_nextMusicClipPitch;
                    m_settings.m_musicSource.Play();
                }
                else
                {
                    m_musicFadingIn = false;
                }
            }
        }
        else if (m_musicFadingIn)
        {
            float volume = CurveUtils.SineInOut(lerp) * m_nextMusicClipVolume; // 0 -> curve (0 -> 0.5 Sin 90 -> 1) * volume 
            m_settings.m_musicSource.volume = volume;

            // Fade-in is done: the volume rests at the target and neither flag is set, so Update
            // leaves the source alone.
            if (lerp >= 1f)
            {
                m_musicFadingOut = false;
                m_musicFadingIn = false;
                m_musicFadeStart = Time.time;
            }
        }
    }

    // ---------------------
    // --- event handler ---
    // ---------------------

    protected override void Subscribe()
    {
        SubscribeTo(ZalnoviaAudioEventCode.PlayOneShotSound, OnPlayOneShotSound);

        SubscribeTo(ZalnoviaAudioEventCode.PlayMusic, OnPlayMusic);
        SubscribeTo(ZalnoviaAudioEventCode.StopMusic, OnStopMusic);

        SubscribeTo(ZalnoviaAudioEventCode.SetSFXVolume, OnSetSFXVolume);
        SubscribeTo(ZalnoviaAudioEventCode.SetMusicVolume, OnSetMusicVolume);

        SubscribeTo(ZalnoviaAudioEventCode.PlayAmbient, OnPlayAmbient);
        SubscribeTo(ZalnoviaAudioEventCode.StopAmbient, OnStopAmbient);

        SubscribeTo(ZalnoviaAudioEventCode.Mute, OnMute);
        SubscribeTo(ZalnoviaAudioEventCode.Unmute, OnUnmute);

        base.Subscribe();
    }

    // ------------
    // --- init ---
    // ------------

    void SetVolumes()
    {
        // Values at or below -80 are sent as -80, so the mixer never receives anything lower; for
        // example, -95 becomes -80 while -20 passes unchanged.
        m_settings.m_masterMixer.SetFloat(k_sfxVolumeKey, (m_sfxVolume <= -80f) ? -80f : m_sfxVolume);
        m_settings.m_masterMixer.SetFloat(k_musicVolumeKey, (m_musicVolume <= -80f) ? -80f : m_musicVolume);
    }

    void DelayedStartMusic()
    {
        // audio may be muted so only call delayed start if the mixer levels are up.
        float value = 0f;
        // This reads the live mixer level rather than the static field, so a mute applied before
        // this runs, which sets -80, blocks auto-play.
        m_settings.m_masterMixer.GetFloat(k_musicVolumeKey, out value);

        if (m_settings.m_autoPlayMusic != MusicClipNames.None && value > -80f)
        {
            OnPlayMusic(ZalnoviaAudioEventCode.PlayMusic, m_settings.m_autoPlayMusic);
        }
    }

    void GetPlayerPrefs()
    {
        if (PlayerPrefs.HasKey(k_musicVolumeKey))
        {
            m_musicVolume = PlayerPrefs.GetFloat(k_musicVolumeKey);
        }

        if (PlayerPrefs.HasKey(k_sfxVolumeKey))
        {
            m_sfxVolume = PlayerPrefs.GetFloat(k_sfxVolumeKey);
        }
    }

    void SetPlayerPrefs()
    {
        PlayerPrefs.SetFloat(k_musicVolumeKey, m_musicVolume);
        PlayerPrefs.SetFloat(k_sfxVolumeKey, m_sfxVolume);
    }

    void InitialiseClips()
    {
        // Only the first resource with a given Name is initialised and indexed; later duplicates
        // are skipped without Init.
        for (int i = 0; i < m_musicClips.Length; i++)
        {
            if (!m_musicDict.ContainsKey(m_musicClips[i].Name))
            {
                m_musicClips[i].Init(this);
                m_musicDict.Add(m_musicClips[i].Name, m_musicClips[i]);
            }
        }
        for (int i = 0; i < m_ambientClips.Length; i++)
        {
            if (!m_ambientDict.ContainsKey(m_ambientClips[i].Name))
            {
                m_ambientClips[i].Init(this);
                m_ambientDict.Add(m_ambientClips[i].Name, m_ambientClips[i]);
            }
        }
        for (int i = 0; i < m_soundClips.Length; i++)
        {
            if (!m_soundDict.ContainsKey(m_soundClips[i].Name))
            {
                m_soundClips[i].Init(this);
                m_soundDict.Add(m_soundClips[i].Name, m_soundClips[i]);
            }
        }
    }


    // -----------------
    // --- callbacks ---
    // -----------------

    void OnPlayMusic(Enum evt, object parameter)
    {
        // The requested volume is scaled by the resource's own volume, while pitch is used as
        // requested.
        AudioEventParams eventParams = GetAudioEventParams(parameter);

        if (m_musicDict.ContainsKey(eventParams.m_id))
        {
            AudioResource music = m_musicDict[eventParams.m_id];

            eventParams.m_volume *= music.Volume;

            if (music.Clip != null)
            {
                // Any fade in progress is cancelled first, so requesting the clip that is already
                // playing just freezes the source at its current volume.
                m_musicFadingIn = false;
                m_musicFadingOut = false;
                // Nothing is loaded on the source, so the new clip starts at once with no
                // crossfade.
                if (m_settings.m_musicSource.clip == null)
                {
                    m_settings.m_musicSource.volume = eventParams.m_volume;
                    m_settings.m_musicSource.pitch = eventParams.m_pitch;
                    m_settings.m_musicSource.clip = music.Clip;
                    m_settings.m_musicSource.Play();
                }
                else if (m_settings.m_musicSource.clip != music.Clip)
                {
                    // A different clip is playing: it fades out from its current volume, and the
                    // new clip, volume and pitch are queued for Update to start.
                    m_musicFadingOut = true;
                    m_musicFadeStart = Time.time;
                    m_musicFadeStartVolume = m_settings.m_musicSource.volume;

                    m_nextMusicClip = music.Clip;
                    m_nextMusicClipVolume = eventParams.m_volume;
                    m_nextMusicClipPitch = eventParams.m_pitch;
                }
            }
            else
            {
                // The clip is not loaded yet, so the settings are applied now and the resource is
                // asked to call DelayedPlayMusicCallback, which plays the clip without a fade.
                m_settings.m_musicSource.volume = eventParams.m_volume;
                m_settings.m_musicSource.pitch = eventParams.m_pitch;
                music.NotifyWhenReady(DelayedPlayMusicCallback, 0);
            }
        }
        else
        {
            Debug.LogWarning("Audio clip not found! " + eventParams.m_id);
        }
    }

    void DelayedPlayMusicCallback(AudioClip audioClip, int index)
    {
        m_settings.m_musicSource.clip = audioClip;
        m_settings.m_musicSource.Play();
    }


    void OnPlayOneShotSound(Enum evt, object parameter)
    {
        AudioEventParams eventParams = GetAudioEventParams(parameter);

        if (m_soundDict.ContainsKey(eventParams.m_id))
        {
            AudioResource sound = m_soundDict[eventParams.m_id];

            int channel = sound.Channel;
            eventParams.m_volume *= sound.Volume;
            eventParams.m_pitch *= sound.Pitch;

            // Out-of-range channels fall back to the last one; for example, with 3 channels a
            // sound on channel 5 plays on channel 2.
            if (channel >= m_settings.m_soundChannels.Length)
            {
                channel = m_settings.m_soundChannels.Length - 1;
            }

            m_settings.m_soundChannels[channel].PlayOneShotSound(sound, eventParams.m_volume, eventParams.m_pitch);
        }
        else
        {
            Debug.LogWarning("Audio clip not found! " + eventParams.m_id);
        }
    }


    void OnStopMusic(Enum evt, object parameter)
    {
        // Unlike the play events, this parameter must be a string; it is matched against clip
        // names.
        string musicClip = (string)parameter;

        if (m_settings.m_musicSource.clip != null)
        {
            // search for resource name
            for (int i = 0; i < m_musicClips.Length; i++)
            {
                if (m_musicClips[i].Name == musicClip)
                {
                    musicClip = m_musicClips[i].ResourceName;
                    break;
                }
            }

            // A fade-out with no queued clip ends, in Update, with the source's clip cleared.
            if (m_settings.m_musicSource.clip.name == musicClip)
            {
                m_nextMusicClip = null;
                m_musicFadeStart = Time.time;
                m_musicFadingOut = true;
                m_musicFadingIn = false;
                m_musicFadeStartVolume = m_settings.m_musicSource.volume;
            }
        }

        // This also drops a queued clip of the same name, so a pending crossfade does not start
        // it.
        if (m_nextMusicClip != null)
        {
            if (m_nextMusicClip.name == musicClip)
            {
                m_nextMusicClip = null;
            }
        }
    }


    void OnSetSFXVolume(Enum evt, object parameter)
    {
        // The parameter must be a boxed float; the new level is applied to the mixer and written
        // to PlayerPrefs.
        m_sfxVolume = (float)parameter;

        SetVolumes();
        SetPlayerPrefs();
    }

    void OnSetMusicVolume(Enum evt, object parameter)
    {
        m_musicVolume = (float)parameter;

        SetVolumes();
        SetPlayerPrefs();
    }


    void OnPlayAmbient(Enum evt, object parameter)
    {
        AudioEventParams eventParams = GetAudioEventParams(parameter);

        if (m_ambientDict.ContainsKey(eventParams.m_id))
        {
            AudioResource ambient = m_ambientDict[eventParams.m_id];

            eventParams.m_volume *= ambient.Volume;
            if (ambient.Clip != null)
            {
                // Ambient switches immediately with no crossfade: the old clip is silenced and
                // paused before the new one replaces it.
                if (m_settings.m_ambientSource.clip != null)
                {
                    m_settings.m_ambientSource.volume = 0f;
                    m_settings.m_ambientSource.Pause();
                }

                m_settings.m_ambientSource.volume = eventParams.m_volume;
                m_settings.m_ambientSource.pitch = eventParams.m_pitch;
                m_settings.m_ambientSource.clip = ambient.Clip;
                m_settings.m_ambientSource.Play();
            }
            else
            {
                m_settings.m_ambientSource.volume = eventParams.m_volume;
                m_settings.m_ambientSource.pitch = eventParams.m_pitch;
                ambient.NotifyWhenReady(DelayedPlayAmbientCallback, 0);
            }
        }
        else
        {
            Debug.LogWarning("Ambient audio clip '" + eventParams.m_id + "' not found! ");
        }
    }

    void DelayedPlayAmbientCallback(AudioClip audioClip, int index)
    {
        m_settings.m_ambientSource.clip = audioClip;
        m_settings.m_ambientSource.Play();
    }


    void OnStopAmbient(Enum evt, object parameter)
    {
        if (m_settings.m_ambientSource.clip != null)
        {
            m_settings.m_ambientSource.volume = 0f;
            m_settings.m_ambientSource.Pause();
            m_settings.m_ambientSource.clip = null;
        }
    }

    void OnMute()
    {
        // Mute writes -80 straight to the mixer without touching the static volumes, so OnUnmute
        // can restore them through SetVolumes.
        m_settings.m_masterMixer.SetFloat(k_musicVolumeKey, -80f);
        m_settings.m_masterMixer.SetFloat(k_sfxVolumeKey, -80f);
    }

    void OnUnmute()
    {
        SetVolumes();
    }


    private static AudioEventParams GetAudioEventParams(object parameter)
    {
        AudioEventParams eventParams = new AudioEventParams();

        eventParams.m_id = String.Empty;
        eventParams.m_volume = 1f;
        eventParams.m_pitch = 1f;

        // Accepted shapes are an object[] of id (enum or string), volume and pitch, with missing
        // trailing entries left at 1; a bare sound, music or ambient clip enum; or a string. For
        // example, an array holding a music enum value and 0.5f gives that value's name, volume
        // 0.5 and pitch 1.
        if (parameter is Array)
        {
            object[] array = (object[])parameter;
            if (array.Length > 0)
            {
                if (array[0] is Enum)
                {
                    eventParams.m_id = array[0].ToString();
                }
                else
                {
                    eventParams.m_id = (string)array[0];
                }
                
            }
            if (array.Length > 1)
            {
                // Volume and pitch must be boxed floats, since unboxing to float requires that
                // exact type.
                eventParams.m_volume = (float)array[1];
            }
            if (array.Length > 2)
            {
                eventParams.m_pitch = (float)array[2];
            }
        }
        else if (parameter is SoundClipNames)
        {
            eventParams.m_id = ((SoundClipNames)parameter).ToString();
        }
        else if (parameter is MusicClipNames)
        {
            eventParams.m_id = ((MusicClipNames)parameter).ToString();
        }
        else if (parameter is AmbientClipNames)
        {
            eventParams.m_id = ((AmbientClipNames)parameter).ToString();
        }
        else
        {
            eventParams.m_id = (string)parameter;
        }

        return eventParams;
    }
}

/*
 * Drives a car's visual effects from its ClientCar state. Awake caches the car, every child
 * particle system and the brake light renderers. It also stops all particles, shows the qualifying
 * trail and rolls once whether a crash shows fire (10%) or the normal crash effect. Update does
 * nothing in RaceMode.None. Outside Race and RaceCountdown, it only manages the qualifying trail
 * for player or rival cars and hides the rest. During a race it switches skid smoke, rain spray,
 * engine smoke, crash effect, sparks, flashing brake lights and the attack trail, and makes the
 * car visible.
 */
using UnityEngine;
using QuaroLia;

[RequireComponent (typeof(ClientCar))]
public class CarEffects : MonoBehaviour
{
    [SerializeField]
    protected GameObject m_model;

    [SerializeField]
    protected TrailRenderer m_attackTrail;

    [SerializeField]
    protected TrailRenderer m_qualifyingTrail;

    [SerializeField]
    protected ParticleSystem m_skidSmokeEffect;

    [SerializeField]
    protected ParticleSystem m_engineSmokeEffect;

    [SerializeField]
    protected ParticleSystem m_engineCrashedEffect;

    [SerializeField]
    protected ParticleSystem m_engineFireEffect;

    [SerializeField]
    protected ParticleSystem m_rainWheelSprayEffectLight;

    [SerializeField]
    protected ParticleSystem m_rainWheelSprayEffectHeavy;

    [SerializeField]
    protected ParticleSystem m_sparksEffect;

    [SerializeField]
    protected float m_sparksSpeedThreshold = 100.0f; // Car must hit this speed before sparks can ever start     

    [SerializeField]
    protected float m_sparksEmitChance = 0.05f; // Chance for sparks to be emitted every frame after speed threshold reached.

    [SerializeField]
    protected float m_sparksDurationMin = 0.02f; // Minimum time spark effect can play

    [SerializeField]
    protected float m_sparksDurationMax = 0.1f; // Maximum time spark effect can play

    [SerializeField]
    protected GameObject m_brakeLight;
    
    private ClientCar m_car;

    /// <summary>
    /// Seconds of skid smoke left. It is refilled to SKID_SMOKE_DISABLE_DELAY while skidding, so
    /// smoke lingers 0.2 s after the skid ends.
    /// </summary>
    private float m_skidTime;

    /// <summary>
    /// -1 means below the speed threshold. A positive value counts down the delay after crossing
    /// it, and 0 means sparks may be rolled for on every frame.
    /// </summary>
    private float m_sparksSpeedTime = -1.0f;
    /// <summary>
    /// Remaining duration of the current spark burst.
    /// </summary>
    private float m_sparksTime;

    /// <summary>
    /// Armed while racing, so the qualifying trail is cleared once, the next time lap progress
    /// turns positive outside a race.
    /// </summary>
    private bool m_resetQualifyingTrailPosition = true;

    private ParticleSystem[] m_allParticles;

    /// <summary>
    /// Starts at -1, so the first enabled frame toggles the light at once; afterwards it counts
    /// down BRAKE_LIGHT_FLASH_SPEED between toggles.
    /// </summary>
    private float m_brakeLightTimer = -1.0f;
    private float m_brakeLightWeatherDelay;
    private MeshRenderer[] m_brakeLightRenderers;
    private bool m_brakeLightOn;
    private ParticleSystem m_crashedEffectRandom;

    const float SKID_SMOKE_DISABLE_DELAY = 0.2f;
    const float SPARKS_SPEED_THRESHOLD_DELAY = 0.2f;
    const float ENGINE_FIRE_CHANCE = 0.1f;
    const float RAIN_WHEEL_SPRAY_DELAY = 1f;
    const float BRAKE_LIGHT_FLASH_SPEED = 0.3f;

    public void Awake()
    {
        m_car = GetComponent<ClientCar>();
        m_allParticles = GetComponentsInChildren<ParticleSystem>(true);
        // Range(0.5, 5) seconds, drawn once per car, so cars start flashing in rain at different
        // times.
        m_brakeLightWeatherDelay = UnityEngine.Random.Range(RAIN_WHEEL_SPRAY_DELAY / 2, RAIN_WHEEL_SPRAY_DELAY * 5);

        if (m_brakeLight)
        {
            m_brakeLightRenderers = m_brakeLight.GetComponentsInChildren<MeshRenderer>();
        }

        m_sparksSpeedTime = -1.0f;
        // Every particle system starts stopped; Update starts only those whose conditions hold.
        foreach (ParticleSystem system in m_allParticles)
        {            
            system.Stop();
        }

        ToggleQualifyingTrail(true);

        // Chosen once in Awake, so a given car always shows the same crash effect.
        m_crashedEffectRandom = UnityEngine.Random.value < ENGINE_FIRE_CHANCE ? m_engineFireEffect : m_engineCrashedEffect;

    }

    private void UpdateQualifyingTrailColor()
    {
        if (m_qualifyingTrail == null)
        {
            return;
        }

        Gradient gradient = m_qualifyingTrail.colorGradient;
        GradientColorKey[] colorKeys = gradient.colorKeys;
        Color teamColor = Game.Palette.TeamColor(m_car);

        // Only color keys take the team color; alpha keys stay as they are, so the trail keeps its
        // fade.
        for (int i = 0;  i < colorKeys.Length; i++)
        {
            colorKeys[i].color = teamColor;
        }

        // Keys and gradient go back through the setters so the trail picks up the new colors.
        gradient.colorKeys = colorKeys;

        m_qualifyingTrail.colorGradient = gradient;
    }

    public void Update()
    {
        if (Game.RaceMode == RaceMode.None)
        {
            return;
        }

        if (Game.RaceMode != RaceMode.Race && Game.RaceMode != RaceMode.RaceCountdown)
        {
            // If qualifying or swapping cars, turn off attack trail but keep qualifying trail visible

            if (m_attackTrail)
            {
                m_attackTrail.enabled = false;
                m_attackTrail.Clear();
            }

            if (m_car.IsPlayerOrRival)
            {
                // Clears the trail once per stretch outside a race, on the first frame lap
                // progress is above zero.
                if (m_resetQualifyingTrailPosition && m_car.LapProgress > 0f && m_qualifyingTrail != null)
                {
                    m_resetQualifyingTrailPosition = false;
                    m_qualifyingTrail.Clear();
                }

                if (m_qualifyingTrail != null)
                {
                    m_qualifyingTrail.enabled = true;
                }

                UpdateQualifyingTrailColor();
            }
            else
            {
                // Cars that are neither player nor rival are hidden outside the race.
                SetVisible(false);
            }

            return;
        }

        // Cars in the pit lane or removed from the track get no skid, rain, smoke, crash or spark
        // effects.
        bool InPitlane = m_car.InPitLane || m_car.RemovedFromTrack;

        // Skidding in rain does not refill the timer, so no skid smoke shows while raining.
        if (m_car.Skidding && !Game.Race.IsRaining)
        {
            // Car might start skidding again, reset time timer
            m_skidTime = SKID_SMOKE_DISABLE_DELAY;
        }
        else
        {
            m_skidTime = Mathf.Max(0.0f, m_skidTime - Time.deltaTime);
        }

        ToggleParticles(m_skidSmokeEffect, !InPitlane && m_skidTime > 0);

        // HeavyRain weather plays the heavy wheel spray; any other raining weather plays the light
        // spray.
        bool isDryRain = Game.Race.CurrentWeather() == WeatherType.HeavyRain;
        ToggleParticles(m_rainWheelSprayEffectLight, !InPitlane && Game.Race.IsRaining && !isDryRain);
        ToggleParticles(m_rainWheelSprayEffectHeavy,  !InPitlane && Game.Race.IsRaining && isDryRain);                       
        // Engine smoke and the crash effect never overlap: smoke shows only for a broken-down car
        // that has not crashed.
        ToggleParticles(m_engineSmokeEffect, !InPitlane && !m_car.Crashed && m_car.IsBrokenDown);
        ToggleParticles(m_crashedEffectRandom, !InPitlane && m_car.Crashed);

        bool shouldPerhapsEmit = false;

        // Example: the first frame above the threshold sets the timer to 0.2. Later frames count
        // it down, and from then on every frame may roll for sparks; dropping below the threshold
        // resets it to -1.
        if (m_car.Speed > m_sparksSpeedThreshold)
        {
            // If we've just hit the threshold for sparks to start appearing from
            // wait a bit before showing sparks to look more realistic.             
            if (m_sparksSpeedTime <= -1.0f)
            {
                m_sparksSpeedTime = SPARKS_SPEED_THRESHOLD_DELAY;
            }
            else
            {
                m_sparksSpeedTime -= Time.deltaTime;

                if (m_sparksSpeedTime <= 0.0f)
                {
                    shouldPerhapsEmit = true; // We've been faster than threshold for enough time to start sparks on random chance                        
                    m_sparksSpeedTime = 0.0f; // Just allows the above 'if' statement to be reset when car slows down.                        
                }
            }
        }
        else
        {
            m_sparksSpeedTime = -1.0f;
        }
        // Roll dice to create new sparks effect if not raining
        if (!InPitlane && shouldPerhapsEmit && m_sparksTime <= 0 && !Game.Race.IsRaining)
        {
            float shouldEmit = UnityEngine.Random.value;

            if (shouldEmit < m_sparksEmitChance)
            {
                m_sparksTime = UnityEngine.Mathf.Lerp(m_sparksDurationMin, m_sparksDurationMax, UnityEngine.Random.value);
            }
        }
        else
        {
            // Countdown till end of spark effect
            m_sparksTime = UnityEngine.Mathf.Max(0.0f, m_sparksTime - UnityEngine.Time.deltaTime);
        }

        ToggleParticles(m_sparksEffect, m_sparksTime > 0);

        if (m_brakeLight && m_brakeLightRenderers != null)
        {
            bool enableBrakeLight = false;

            // The pit lane flashes the brake lights regardless of weather. In rain, flashing
            // starts once TimeInCurrentWeather reaches this car's delay.
            if (m_car.InPitLane)
            {
                enableBrakeLight = true;
            }
            else if (Game.Race.IsRaining)
            {
                enableBrakeLight = Game.Race.TimeInCurrentWeather >= m_brakeLightWeatherDelay;
            }

            if (enableBrakeLight)
            {
                // Toggles every 0.3 s, so one on-off cycle takes 0.6 s.
                m_brakeLightTimer -= UnityEngine.Time.deltaTime;

                if (m_brakeLightTimer <= 0.0f)
                {
                    EnableBrakeLight(!m_brakeLightOn);
                    m_brakeLightTimer = BRAKE_LIGHT_FLASH_SPEED;
                }
            }
            else
            {
                EnableBrakeLight(false);
                m_brakeLightTimer = -1;
            }            
        }

        if (m_attackTrail)
        {
            m_attackTrail.enabled = !InPitlane && m_car.DrivingStyle == EDrivingStyle.Attack;
        }

        if (m_qualifyingTrail != null)
        {
            // Racing re-arms the one-time clear and hides the qualifying trail.
            m_resetQualifyingTrailPosition = true;
            m_qualifyingTrail.enabled = false;
        }

        SetVisible(true);
        
    }

    void EnableBrakeLight(bool enable)
    {
        if (m_brakeLightRenderers != null)
        {
            for (int i = 0; i < m_brakeLightRenderers.Length; i++)
            {
                m_brakeLightRenderers[i].enabled = enable;
            }
        }

        m_brakeLightOn = enable;
    }

    private void ToggleParticles(ParticleSystem particles, bool isOn)
    {
        if (particles != null)
        {
            // Play only when not already playing, so an active system is not restarted each frame.
            // Stop(true) also stops child systems.
            if (isOn && !particles.isPlaying)
            {
                particles.Play(true);
            }
            else if (!isOn)
            {
                particles.Stop(true);
            }
        }
    }

    public void SetVisible(bool visible)
    {
        if (m_model != null)
        {
            // Compares first, so SetActive is only called on a change.
            if (m_model.activeSelf != visible)
            {
                m_model.SetActive(visible);
            }
        }

        foreach(ParticleSystem particles in m_allParticles)
        {
            if (particles.gameObject.activeSelf != visible)
            {
                particles.gameObject.SetActive(visible);
            }
        }

        // Hiding also disables the qualifying trail; showing leaves its enabled state to Update.
        if (!visible && m_qualifyingTrail != null)
        {
            m_qualifyingTrail.enabled = false;
        }
    }

    public void ToggleQualifyingTrail(bool visible)
    {
        if (m_qualifyingTrail != null)
        {
            // Activates or deactivates the trail object, and clears existing trail points either
            // way.
            m_qualifyingTrail.gameObject.SetActive(visible);
            m_qualifyingTrail.Clear();
        }

    }
}

// Stands in for Unity's engine API: AudioClip, AudioSource, AudioListener and UnityEngine.Audio's AudioMixer and AudioMixerSnapshot, which keep the values set on them and play no sound.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        private bool m_playing;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public float time;

        public bool isPlaying { get { return m_playing; } }

        public void Play()
        {
            m_playing = true;
        }

        public void Pause()
        {
            m_playing = false;
        }

        public void Stop()
        {
            m_playing = false;
            time = 0f;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_values.TryGetValue(name, out value);
        }
    }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach)
        {
        }
    }
}

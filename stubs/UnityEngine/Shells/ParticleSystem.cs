// Stands in for Unity's engine API: UnityEngine.ParticleSystem, which keeps whether it plays and emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool m_playing;

        public bool isPlaying { get { return m_playing; } }

        public void Play(bool withChildren = true)
        {
            m_playing = true;
            foreach (ParticleSystem child in ChildSystems(withChildren))
            {
                child.m_playing = true;
            }
        }

        public void Stop(bool withChildren = true)
        {
            m_playing = false;
            foreach (ParticleSystem child in ChildSystems(withChildren))
            {
                child.m_playing = false;
            }
        }

        public void Clear()
        {
        }

        private ParticleSystem[] ChildSystems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[0];
        }
    }
}

// Stands in for Unity's engine API: UnityEngine.Gradient and GradientColorKey, colour keys kept as set.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_colorKeys.Clone(); }
            set { m_colorKeys = value != null ? (GradientColorKey[])value.Clone() : new GradientColorKey[0]; }
        }
    }
}

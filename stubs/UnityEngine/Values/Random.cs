// Stands in for Unity's engine API: UnityEngine.Random, a shared pseudo-random generator.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();

        public static float value
        {
            get
            {
                lock (s_random)
                {
                    return (float)(s_random.Next(0, 16777217) / 16777216.0);
                }
            }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            lock (s_random)
            {
                return s_random.Next(minInclusive, maxExclusive);
            }
        }
    }
}

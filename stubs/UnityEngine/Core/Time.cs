// Stands in for Unity's engine API: UnityEngine.Time; the clock that EngineHost's frame loop advances.
namespace UnityEngine
{
    public static class Time
    {
        private static float s_timeScale = 1f;
        private static float s_fixedDeltaTime = 0.02f;
        private static float s_maximumDeltaTime = 1f / 3f;
        internal static float s_time;
        internal static float s_deltaTime;
        internal static float s_unscaledTime;
        internal static float s_unscaledDeltaTime;
        internal static float s_smoothDeltaTime;
        internal static float s_fixedTime;
        internal static int s_frameCount;
        internal static bool s_inFixedStep;

        public static float time
        {
            get { return s_inFixedStep ? s_fixedTime : s_time; }
        }

        public static float deltaTime
        {
            get { return s_inFixedStep ? s_fixedDeltaTime : s_deltaTime; }
        }

        public static float unscaledTime
        {
            get { return s_unscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_unscaledDeltaTime; }
        }

        public static float realtimeSinceStartup
        {
            get { return s_unscaledTime; }
        }

        public static float smoothDeltaTime
        {
            get { return s_smoothDeltaTime; }
        }

        public static int frameCount
        {
            get { return s_frameCount; }
        }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_fixedDeltaTime; }
            set { s_fixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        }

        public static float maximumDeltaTime
        {
            get { return s_maximumDeltaTime; }
            set { s_maximumDeltaTime = value; }
        }

        internal static void BeginFrame(float dt)
        {
            s_frameCount++;
            s_unscaledDeltaTime = dt;
            s_unscaledTime += dt;
            s_deltaTime = System.Math.Min(dt, s_maximumDeltaTime) * s_timeScale;
            s_time += s_deltaTime;
            s_smoothDeltaTime = s_frameCount == 1 ? s_deltaTime : s_smoothDeltaTime + (s_deltaTime - s_smoothDeltaTime) * 0.2f;
        }

        internal static void Reset()
        {
            s_timeScale = 1f;
            s_fixedDeltaTime = 0.02f;
            s_maximumDeltaTime = 1f / 3f;
            s_time = 0f;
            s_deltaTime = 0f;
            s_unscaledTime = 0f;
            s_unscaledDeltaTime = 0f;
            s_smoothDeltaTime = 0f;
            s_fixedTime = 0f;
            s_frameCount = 0;
            s_inFixedStep = false;
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): the clock that the player loop advances a frame at a time.
namespace UnityEngine
{
    public static class Time
    {
        static double s_time, s_unscaledTime, s_fixedTime;
        static float s_deltaTime, s_unscaledDeltaTime;
        static bool s_inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        public static float time => s_inFixedStep ? (float)s_fixedTime : (float)s_time;
        public static float deltaTime => s_inFixedStep ? fixedDeltaTime : s_deltaTime;
        public static float unscaledTime => (float)s_unscaledTime;
        public static double unscaledTimeAsDouble => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float fixedTime => (float)s_fixedTime;
        public static float fixedUnscaledDeltaTime => timeScale > 0f ? fixedDeltaTime / timeScale : fixedDeltaTime;
        // game time is simulated: real time since start is the unscaled time of the frames run
        public static float realtimeSinceStartup => (float)s_unscaledTime;
        public static double realtimeSinceStartupAsDouble => s_unscaledTime;

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            s_unscaledDeltaTime = frameTime;
            s_unscaledTime += frameTime;
            s_deltaTime = frameTime * timeScale;
            s_time += s_deltaTime;
        }

        internal static void BeginFixedStep()
        {
            s_fixedTime += fixedDeltaTime;
            s_inFixedStep = true;
        }

        internal static void EndFixedStep()
        {
            s_inFixedStep = false;
        }

        internal static void Reset()
        {
            s_time = s_unscaledTime = s_fixedTime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}

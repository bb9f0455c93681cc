// Stand-in for UnityEngine's Time: the clocks that the stand-in frame loop advances.
namespace UnityEngine
{
    public static class Time
    {
        internal static bool s_InFixedStep;
        static float s_DeltaTime, s_FixedDeltaTime = 0.02f, s_TimeScale = 1f;

        public static float time { get; internal set; }
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0f ? 0f : value; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static int frameCount { get; internal set; }
        internal static float levelLoadTime;

        internal static void Advance(float unscaled, float realtime)
        {
            frameCount++;
            unscaledDeltaTime = unscaled;
            unscaledTime += unscaled;
            // The realtimeSinceStartup value changes only here, once a frame, so two reads in the
            // same frame give the same value, unlike Unity, where it follows the system timer and
            // moves between reads.
            realtimeSinceStartup = realtime;
            s_DeltaTime = System.Math.Min(unscaled, maximumDeltaTime) * s_TimeScale;
            time += s_DeltaTime;
        }

        internal static void Reset()
        {
            time = unscaledTime = unscaledDeltaTime = fixedTime = realtimeSinceStartup = levelLoadTime = 0f;
            s_DeltaTime = 0f;
            s_FixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
            maximumDeltaTime = 1f / 3f;
            frameCount = 0;
            s_InFixedStep = false;
        }
    }
}

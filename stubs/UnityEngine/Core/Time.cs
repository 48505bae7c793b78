// Stand-in for UnityEngine.Time (Unity engine): the game clocks, advanced by EngineLoop.RunFrame.
// Real time here is the sum of the frames' unscaled delta times, so runs repeat exactly.
namespace UnityEngine
{
    public static class Time
    {
        private static float deltaTimeValue;
        private static bool inFixedStep;

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static double timeAsDouble { get; private set; }

        /// <summary>
        /// Inside a fixed step this still gives the frame's time, while Unity's Time.time gives
        /// fixedTime during FixedUpdate. Within a frame, realtimeSinceStartup stays put here,
        /// unlike Unity's wall clock.
        /// </summary>
        public static float time => (float)timeAsDouble;

        public static float deltaTime => inFixedStep ? fixedDeltaTime : deltaTimeValue;

        public static double unscaledTimeAsDouble { get; private set; }

        public static float unscaledTime => (float)unscaledTimeAsDouble;

        public static float unscaledDeltaTime { get; private set; }

        public static double realtimeSinceStartupAsDouble => unscaledTimeAsDouble;

        public static float realtimeSinceStartup => (float)unscaledTimeAsDouble;

        public static float fixedTime { get; private set; }

        public static int frameCount { get; private set; }

        internal static void BeginFrame(float unscaledDelta)
        {
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            unscaledTimeAsDouble += unscaledDelta;
            deltaTimeValue = Mathf.Min(unscaledDelta, maximumDeltaTime) * timeScale;
            timeAsDouble += deltaTimeValue;
        }

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            inFixedStep = true;
        }

        internal static void EndFixedStep()
        {
            inFixedStep = false;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            timeAsDouble = 0;
            unscaledTimeAsDouble = 0;
            unscaledDeltaTime = 0;
            deltaTimeValue = 0;
            fixedTime = 0;
            frameCount = 0;
            inFixedStep = false;
        }
    }
}
